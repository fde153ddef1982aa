/*
 * Runs the adjustment states one at a time with every static callback replaced, and records each
 * application state they ask for. The constructor makes all callbacks succeed. Each test then
 * makes some fail, cancel or return a result code. It checks CalcResult, whether Transmit moves
 * on, and what SetSystemStateByResult asks for. The last test checks the system states' Transit
 * separately.
 */
using System;
using System.Collections.Generic;
using BRIVETEC;
using BRIVETEC.AdjustState;
using BRIVETEC.SystemState;
using Xunit;

namespace OpticalWindowAdjuster.Tests
{
    /// <summary>The adjustment states' results and transitions, and the system states' transitions.</summary>
    public sealed class StateTests
    {
        /// <summary>
        /// Filled in order through SetSystemStateCallback, so the last entry is the most recent
        /// request.
        /// </summary>
        private readonly List<ApplicationState> requested = new List<ApplicationState>();

        public StateTests()
        {
            // The hooks are static, so each test's new class instance resets them all to succeed
            // before the test changes some.
            Func<bool> succeed = () => true;
            BaseAdjustState.SetSystemStateCallback = requested.Add;
            BaseAdjustState.AsyncShowLogsCallback = (level, messages) => { };
            BaseAdjustState.OutputFileCallback = succeed;
            InitializeState.PrePrepareCallback = () => PrePrepareResult.OK;
            PasswordAuthState.PasswordAuthCallback = () => PasswordAuthResult.OK;
            PrepareState.PrepareCallback = succeed;
            CircuitBoardCheckState.CircuitBoardCheckCallback = succeed;
            NewAdjustingState.NewAdjustCallback = succeed;
            WriteState.WriteCallback = succeed;
            CheckState.CheckCallback = succeed;
            CheckState.CheckAllChannelResultCallback = succeed;
            ClearState.ClearCallback = succeed;
        }

        /// <summary>Runs one state as StartAdjust does and checks that it stays with its result and what that result maps to.</summary>
        private void AssertEndsIn(IAdjustState state, StateResult result, ApplicationState applicationState)
        {
            state.Exec();
            // A state whose step did not succeed gives itself back from Transmit, so the run does
            // not move on.
            Assert.Same(state, state.Transmit());
            Assert.Equal(result, state.CalcResult);
            state.SetSystemStateByResult();
            Assert.Equal(applicationState, requested[requested.Count - 1]);
        }

        [Fact]
        public void EachCompletedStepLeadsToTheNextUntilTheRunIsCompleted()
        {
            IAdjustState state = new InitializeState();
            var order = new List<Type>();
            // Each Transmit after a successful Exec gives the next state. FinalizeState is the one
            // that reports the run completed.
            while (!state.IsAdjustCompleted)
            {
                state.Exec();
                state = state.Transmit();
                order.Add(state.GetType());
            }

            Assert.Equal(new[] { typeof(PasswordAuthState), typeof(PrepareState), typeof(CircuitBoardCheckState), typeof(NewAdjustingState),
                                 typeof(WriteState), typeof(CheckState), typeof(ClearState), typeof(FileOutputState), typeof(FinalizeState) }, order);
            state.SetSystemStateByResult();
            // A successful run returns the application to Connected.
            Assert.Equal(ApplicationState.Connected, requested[requested.Count - 1]);
        }

        [Fact]
        public void AFailedStepStaysInItsStateAndEndsTheRunInItsApplicationState()
        {
            // A failed file creation test and a failed master/slave check go back to Connected,
            // while failing to get the serial number is an internal error.
            InitializeState.PrePrepareCallback = () => PrePrepareResult.FileCreationError;
            AssertEndsIn(new InitializeState(), StateResult.FileCreateTestError, ApplicationState.Connected);
            InitializeState.PrePrepareCallback = () => PrePrepareResult.MSSettingCheckError;
            AssertEndsIn(new InitializeState(), StateResult.MasterSlaveSettingCheckError, ApplicationState.Connected);
            InitializeState.PrePrepareCallback = () => PrePrepareResult.SerialGetError;
            AssertEndsIn(new InitializeState(), StateResult.ErrorOccured, ApplicationState.InternalError);

            // Cancelling the password dialog returns to Connected, and an error in it is an
            // internal error.
            PasswordAuthState.PasswordAuthCallback = () => PasswordAuthResult.Cancel;
            AssertEndsIn(new PasswordAuthState(), StateResult.PasswordAuthCanceled, ApplicationState.Connected);
            PasswordAuthState.PasswordAuthCallback = () => PasswordAuthResult.Error;
            AssertEndsIn(new PasswordAuthState(), StateResult.ErrorOccured, ApplicationState.InternalError);

            Func<bool> fail = () => false;
            PrepareState.PrepareCallback = fail;
            CircuitBoardCheckState.CircuitBoardCheckCallback = fail;
            NewAdjustingState.NewAdjustCallback = fail;
            WriteState.WriteCallback = fail;
            // CheckState fails on the all-channel result, while its CheckCallback still succeeds.
            CheckState.CheckAllChannelResultCallback = fail;
            ClearState.ClearCallback = fail;
            foreach (IAdjustState state in new IAdjustState[] { new PrepareState(), new CircuitBoardCheckState(), new NewAdjustingState(),
                                                                new WriteState(), new CheckState(), new ClearState() })
            {
                AssertEndsIn(state, StateResult.ErrorOccured, ApplicationState.InternalError);
            }
            // FileOutputState uses the base class's shared output hook.
            BaseAdjustState.OutputFileCallback = fail;
            AssertEndsIn(new FileOutputState(), StateResult.ErrorOccured, ApplicationState.InternalError);
        }

        [Fact]
        public void ACancelledStepAsksForStoppingAndStaysInItsStateWithoutThrowing()
        {
            // Each hook throws OperationCanceledException, and the state must end without passing
            // it on.
            Func<bool> cancel = () => throw new OperationCanceledException();
            InitializeState.PrePrepareCallback = () => throw new OperationCanceledException();
            PasswordAuthState.PasswordAuthCallback = () => throw new OperationCanceledException();
            PrepareState.PrepareCallback = cancel;
            CircuitBoardCheckState.CircuitBoardCheckCallback = cancel;
            NewAdjustingState.NewAdjustCallback = cancel;
            CheckState.CheckCallback = cancel;

            foreach (IAdjustState state in new IAdjustState[] { new InitializeState(), new PasswordAuthState(), new PrepareState(),
                                                                new CircuitBoardCheckState(), new NewAdjustingState(), new CheckState() })
            {
                requested.Clear();
                // A cancel gives Canceled, first asks for Stopping, and ends in InternalError.
                // Clearing requested beforehand makes requested[0] this state's first request.
                AssertEndsIn(state, StateResult.Canceled, ApplicationState.InternalError);
                Assert.Equal(ApplicationState.Stopping, requested[0]);
            }
        }

        [Fact]
        public void AResultThatIsNoEndOfARunIsRefused()
        {
            // A state that has not run has no result yet, so moving on and mapping the result both
            // throw.
            Assert.Throws<InvalidOperationException>(() => new PrepareState().Transmit());
            Assert.Throws<InvalidOperationException>(() => new PrepareState().SetSystemStateByResult());
        }

        [Fact]
        public void SystemStatesRefuseTheTransitionsTheyForbid()
        {
            // The system states share a static UI, so it gets a form before any state is taken or
            // switched.
            BaseSystemState.UI = new FormDouble();
            ISystemState disconnected = DisconnectedState.GetState();
            ISystemState connected = ConnectedState.GetState();
            ISystemState calculating = CalculatingState.GetState();
            ISystemState stopping = StoppingState.GetState();
            ISystemState error = InternalErrorState.GetState();

            // A refused transition returns the state itself, and Transit returns the same
            // instances GetState gives.
            Assert.Same(disconnected, disconnected.Transit(ApplicationState.Calculating));
            Assert.Same(disconnected, disconnected.Transit(ApplicationState.Stopping));
            Assert.Same(connected, disconnected.Transit(ApplicationState.Connected));
            // From Connected, Stopping is refused and Calculating is accepted.
            Assert.Same(connected, connected.Transit(ApplicationState.Stopping));
            Assert.Same(calculating, connected.Transit(ApplicationState.Calculating));
            Assert.Same(stopping, calculating.Transit(ApplicationState.Stopping));
            Assert.Same(error, stopping.Transit(ApplicationState.InternalError));
            // Of the two targets tried, InternalError allows only Disconnected.
            Assert.Same(error, error.Transit(ApplicationState.Connected));
            Assert.Same(disconnected, error.Transit(ApplicationState.Disconnected));

            // Of these three, only Connected can start a run, only Calculating can be cancelled,
            // and Stopping allows neither.
            Assert.True(connected.IsExecutable && !connected.IsCancelable);
            Assert.True(calculating.IsCancelable && !calculating.IsExecutable);
            Assert.False(stopping.IsCancelable || stopping.IsExecutable);
        }
    }
}
