/*
 * Drives a sensor's contamination-table adjustment from start to finish over a serial connection.
 * The constructor wires the UI buttons, the Connection and the static callbacks of the
 * adjust-state classes to methods here. AsyncStartAdjust runs the adjust-state loop on a
 * background task, and the states call back into the step methods: pre-prepare, password, prepare,
 * calculate, write, check, clear and circuit-board check. Those methods send sensor commands and
 * share the per-run fields resultValue, lowAdjust and the check arrays. Cancellation is
 * cooperative: CancelMainExec trips the token and the per-channel IsTerminated flags, and the
 * steps poll ThrowExceptionIfMainTaskCanceled between commands.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace BRIVETEC
{
    /// <summary>
    /// Holds one adjustment session's state and the step methods the adjust states call back into;
    /// a single run is tracked at a time, through adjustTask and mainTaskCancelToken.
    /// </summary>
    internal class OpticalWindowAdjuster
    {
        /// <summary>
        /// The state whose Exec runs next in StartAdjust; each Transmit replaces it, and the run's
        /// continuation in AsyncStartAdjust reads it to finalize and report the run.
        /// </summary>
        private AdjustState.IAdjustState currentAdjustState;

        /// <summary>
        /// Application-level state, changed only through SetSystemState; its IsExecutable and
        /// IsCancelable flags decide whether the start button starts or stops a run and whether
        /// cancel checks throw.
        /// </summary>
        private SystemState.ISystemState currentSystemState;
        /// <summary>
        /// The one serial connection; RebootSensor disconnects it and reconnects it to the same
        /// port around a sensor reboot.
        /// </summary>
        private Connection currentConnection;
        /// <summary>
        /// Created for each run in AsyncStartAdjust, then disposed and set to null by that run's
        /// continuation, so it is non-null only while a run is in progress.
        /// </summary>
        private System.Threading.CancellationTokenSource mainTaskCancelToken;
        private String currentSerialNumber;
        /// <summary>
        /// Per-run values for Low and High: preAdjust holds the table read from the sensor with
        /// offsets included, and final holds the new values without the per-channel offsets, which
        /// WriteContamiTable and CheckContamiValue add back.
        /// </summary>
        private ContamiValues resultValue;
        private OutputFile outputManager;
        /// <summary>
        /// Per-channel calculators, with index 0 for channel 1; PrepareAdjust replaces the array
        /// each run, and until then its entries are null, which CancelMainExec skips.
        /// </summary>
        private ContamiAdjust[] lowAdjust = new ContamiAdjust[Config.MaxContamiChannel];
        /// <summary>
        /// Filled by CheckContamiValue with one check per channel, built from the read-back Low
        /// values; IsCheckCompleted and CancelMainExec walk it afterwards.
        /// </summary>
        private ContamiCheck[] digitalACheck = new ContamiCheck[Config.MaxContamiChannel];
        /// <summary>
        /// Same as digitalACheck, built from the read-back High values.
        /// </summary>
        private ContamiCheck[] digitalBCheck = new ContamiCheck[Config.MaxContamiChannel];
        /// <summary>
        /// Ends up holding the continuation rather than the main task, so when ExitApplication sees
        /// it finished, finalization has run as well.
        /// </summary>
        private System.Threading.Tasks.Task adjustTask;
        /// <summary>
        /// Set when a run starts, and passed to the output manager together with the serial number
        /// when the output file info is set.
        /// </summary>
        private DateTime adjustStartTime;
        /// <summary>
        /// The sensor's channel and DA value, read before the circuit-board check and written back
        /// after it.
        /// </summary>
        private int _sensorChannel;
        private int _sensorDAValue;
        private CircuitBoardCheck circuitBoardCheck;


        /// <summary>
        /// Set once in the constructor; all UI output and dialogs go through this interface.
        /// </summary>
        public IOpticalWindowAdjusterForm UI { get; private set; }

        /// <summary>
        /// Order matters here. The UI must be registered with the system-state base class before
        /// any state change. outputManager must exist before InitializeAdjustState binds its
        /// OutputAllFiles. currentSystemState must hold the disconnected state before
        /// SetSystemState, which calls Transit on the current state.
        /// </summary>
        public OpticalWindowAdjuster(IOpticalWindowAdjusterForm systemUI)
        {
            this.UI = systemUI;

            // Static, so every system-state instance uses this same UI when it is applied.
            SystemState.BaseSystemState.UI = systemUI;

            outputManager = new OutputFile(Config.MaxContamiChannel);


            InitializeAdjustState();
            // Overwrites the NotStartState that InitializeAdjustState just set; StartAdjust
            // creates a fresh InitializeState again for each run.
            currentAdjustState = new AdjustState.InitializeState();


            currentConnection = new Connection();
            // The UI calls these directly: connect, disconnect and port search go to the
            // Connection, while start, cancel and exit come back to this class.
            UI.SearchSerialPortsCallback = currentConnection.SearchSerialPorts;
            UI.ConnectCallback = currentConnection.Connect;
            UI.DisconnectCallback = currentConnection.Disconnect;
            UI.AsyncStartAdjustCallback = AsyncStartAdjust;
            UI.ExecutionCancelCallback = CancelMainExec;
            UI.ExitApplicationCallback = ExitApplication;

            // The connection reports its own state changes and logs through this object, so they
            // reach both the UI and the detail log.
            currentConnection.SetSystemStateCallback = SetSystemState;
            currentConnection.AsyncShowLogsCallback = OutputLogs;

            // Seeded here because SetSystemState transits from the current state and so needs one
            // to exist.
            currentSystemState = SystemState.DisconnectedState.GetState();
            SetSystemState(ApplicationState.Disconnected);

            // A static callback shared by all contamination data objects, so their messages join
            // the same UI log and detail log.
            BaseContamiData.OutputLogCallback = OutputLogs;

            currentSerialNumber = "";
            mainTaskCancelToken = null;

        }




        /// <summary>
        /// Asks the current state for its successor and then applies it; both the UI thread and the
        /// adjust task call it.
        /// </summary>
        private void SetSystemState(ApplicationState nextState)
        {
            currentSystemState = currentSystemState.Transit(nextState);
            currentSystemState.Change();
        }

        /// <summary>
        /// Binds the static callbacks of the adjust-state classes to this instance's step methods.
        /// Because the callbacks are static, the most recently constructed adjuster owns them.
        /// </summary>
        private void InitializeAdjustState()
        {
            currentAdjustState = new AdjustState.NotStartState();

            AdjustState.BaseAdjustState.SetSystemStateCallback = SetSystemState;
            AdjustState.BaseAdjustState.AsyncShowLogsCallback = OutputLogs;
            // Lets the adjust states trigger writing all output files.
            AdjustState.BaseAdjustState.OutputFileCallback = outputManager.OutputAllFiles;

            AdjustState.InitializeState.PrePrepareCallback = PrePrepareExecution;
            AdjustState.PasswordAuthState.PasswordAuthCallback = AuthenticatePassword;
            AdjustState.PrepareState.PrepareCallback = PrepareAdjust;
            AdjustState.AdjustingState.AdjustCallback = AdjustMain;
            AdjustState.WriteState.WriteCallback = WriteContamiTable;
            AdjustState.CheckState.CheckCallback = CheckContamiValue;
            AdjustState.CheckState.CheckAllChannelResultCallback = IsCheckCompleted;
            AdjustState.ClearState.ClearCallback = ClearParameters;
            AdjustState.NewAdjustingState.NewAdjustCallback = NewAdjustMain;
            AdjustState.CircuitBoardCheckState.CircuitBoardCheckCallback = CircuitBoardCheckCalculation;

        }



        /// <summary>
        /// Toggle for the start button. It starts a run when the system state is executable,
        /// otherwise stops the running one if the state is cancelable, and does nothing in any
        /// other state.
        /// </summary>
        private void AsyncStartAdjust()
        {
            if (currentSystemState.IsExecutable)
            {
                // A new token per run; the previous run's continuation disposed the old one.
                mainTaskCancelToken = new System.Threading.CancellationTokenSource();

                UI.AsyncShowSerialNumber("");
                // Recorded before the task starts so that PrePrepareExecution can pass it to the
                // output file setup.
                adjustStartTime = DateTime.Now;
                outputManager.RefreshValues();

                // The token only keeps the task from starting if it is already canceled; once
                // StartAdjust runs, cancellation relies on ThrowExceptionIfMainTaskCanceled and
                // the IsTerminated flags.
                adjustTask =
                    Task.Factory.StartNew(StartAdjust, mainTaskCancelToken.Token);   //メイン処理開始

                // The continuation has no options, so it runs whether StartAdjust finished, threw
                // or never started. If an Exec threw, currentAdjustState is still the state that
                // threw, because Transmit was not reached, so FinalizeExec and
                // SetSystemStateByResult act on that state.
                adjustTask = adjustTask.ContinueWith
                    (_ =>
                    {
                        currentAdjustState.FinalizeExec();
                        currentAdjustState.SetSystemStateByResult();

                        if (currentAdjustState.CalcResult == AdjustState.StateResult.Canceled)
                        {
                            // Only the Canceled result gets a log line here; other outcomes are
                            // handled through SetSystemStateByResult.
                            OutputLogs(NoticeLevel.Error, new ShowMessages("Adjustment terminated.", "調整を中止しました"));
                        }

                        // Disposed at the very end of the run, after the state has been finalized
                        // and reported.
                        mainTaskCancelToken.Dispose();
                        mainTaskCancelToken = null;
                    }
                    );

            }
            else if (currentSystemState.IsCancelable)
            {
                // Moves to Stopping before canceling; the run's continuation then reports the
                // outcome through SetSystemStateByResult once the task ends.
                SetSystemState(ApplicationState.Stopping);
                CancelMainExec();
            }
        }

        /// <summary>
        /// Body of the background task. It runs the adjust-state machine by calling Exec on the
        /// current state and then Transmit to get the next one. Any result not listed in the loop
        /// condition keeps the loop going with whatever state Transmit returned.
        /// </summary>
        private void StartAdjust()
        {
            // Clears shown parameters and enters Calculating before the first state runs, so
            // cancel checks act from the start if that state reports IsCancelable.
            UI.AsyncResetParameters();
            SetSystemState(ApplicationState.Calculating);
            // A fresh InitializeState for each run, so a rerun never resumes from the previous
            // run's last state.
            currentAdjustState = new AdjustState.InitializeState(); 

            do
            {
                currentAdjustState.Exec();


                currentAdjustState = currentAdjustState.Transmit();

            }
            // The state tested here is the one just returned by Transmit, not the one that
            // executed; completion or any of the listed results ends the task.
            while (!(currentAdjustState.IsAdjustCompleted ||
                     currentAdjustState.CalcResult == AdjustState.StateResult.PasswordAuthCanceled ||
                     currentAdjustState.CalcResult == AdjustState.StateResult.Canceled ||
                     currentAdjustState.CalcResult == AdjustState.StateResult.ErrorOccured ||
                     currentAdjustState.CalcResult == AdjustState.StateResult.FileCreateTestError ||
                     currentAdjustState.CalcResult == AdjustState.StateResult.MasterSlaveSettingCheckError));

        }

        /// <summary>
        /// Expects a run started by AsyncStartAdjust, since it cancels mainTaskCancelToken
        /// directly. After the token, it flags every existing per-channel adjust and check object
        /// as terminated. Entries that are still null, such as the check arrays before
        /// CheckContamiValue has run, are skipped.
        /// </summary>
        private void CancelMainExec()
        {
            OutputLogs(NoticeLevel.Info, new ShowMessages("Terminating adjustment.", "調整を中止しています"));
            mainTaskCancelToken.Cancel();


            for (int i = 0; i < Config.MaxContamiChannel; i++)
            {
                if (lowAdjust != null && lowAdjust[i] != null)
                {
                    lowAdjust[i].IsTerminated = true;
                }
                if (digitalACheck != null && digitalACheck[i] != null)
                {
                    digitalACheck[i].IsTerminated = true;
                }
                if (digitalBCheck != null && digitalBCheck[i] != null)
                {
                    digitalBCheck[i].IsTerminated = true;
                }
            }
        }


        /// <summary>
        /// The cooperative cancellation point that the steps poll between sensor commands. It
        /// throws only when the system state is cancelable and cancellation was requested, so a
        /// request made in a non-cancelable state takes effect only once the state becomes
        /// cancelable. The exception unwinds through the step method and StartAdjust, ending the
        /// task, and the continuation then runs.
        /// </summary>
        private void ThrowExceptionIfMainTaskCanceled()
        {
            if (currentSystemState.IsCancelable)
            {
                if (mainTaskCancelToken.Token.IsCancellationRequested)
                {
                    throw new OperationCanceledException();
                }
            }
        }

        /// <summary>
        /// Shutdown handler. It polls up to ten times, each time sleeping FinalizeWaitTime/10
        /// milliseconds and pumping UI messages so updates queued by the task keep flowing. For
        /// example, a FinalizeWaitTime of 3000 gives ten 300 ms waits. Once the run's continuation
        /// has ended it disconnects and stops polling; with no run ever started, all ten waits
        /// pass.
        /// </summary>
        private void ExitApplication()
        {
            for (int i = 0; i < 10; i++)
            {
                System.Threading.Thread.Sleep(Config.FinalizeWaitTime / 10);
                Application.DoEvents();
                if (adjustTask != null)
                {
                    // adjustTask is the continuation, so these statuses mean finalization has
                    // finished too.
                    if (adjustTask.Status == TaskStatus.Canceled ||
                        adjustTask.Status == TaskStatus.RanToCompletion)
                    {
                        //念のため接続切断
                        currentConnection.Disconnect();
                        SetSystemState(ApplicationState.Disconnected);
                        break;
                    }
                }
            }
            // Cleared whether or not the task finished within the polling time.
            adjustTask = null;

            // Files are written here only if the output manager reports they were not written yet,
            // so a finished run is not written twice.
            if (outputManager.IsFileOutputCompleted == false)
            {
                OutputLogs(NoticeLevel.Info, new ShowMessages("Saving data to a file.", "強制終了により、調整結果の詳細をファイル出力します"));
                outputManager.OutputAllFiles();
            }
            Application.DoEvents();
        }




        //-----------------------------------------------


        private PrePrepareResult PrePrepareExecution()
        {

            // Blocks for DualScanWaitTime seconds before any command is sent, with a cancel check
            // each second.
            WaitDualScanMode();

            //マスタースレーブ設定確認=>NGならエラー終了
            OutputLogs(NoticeLevel.Info, new ShowMessages("Checking master-slalve setting.", "センサのマスタースレーブ機能設定を確認します"));
            // The master-slave setting is checked first; when it is enabled, the run ends before
            // the serial number is read.
            Command.SafetySR07 getMasterSlaveResult = Command.SafetySR07.Send();

            if (getMasterSlaveResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain master-slave setting.", "安全SR07コマンドエラー：マスタースレーブ設定の取得に失敗しました"));
                //適切に接続できていない
                return PrePrepareResult.MSGetError;
            }
            // An enabled setting ends pre-preparation here without a log line.
            if (getMasterSlaveResult.ReceivedMasterSlaveEnable)
            {
                //マスタースレーブ設定がON状態
                return PrePrepareResult.MSSettingCheckError;
            }


            //シリアル番号取得し、UI出力
            OutputLogs(NoticeLevel.Info, new ShowMessages("Obtaining serial number.", "センサからシリアル番号を取得します"));
            Command.SharpCR serialResult
                = Command.SharpCR.Send(Command.SharpCRParams.SerialNumber);
            if (serialResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain serial number.", "#CRコマンドエラー：シリアル番号の取得に失敗しました"));

                return PrePrepareResult.SerialGetError;
            }
            // Kept for the output file setup below and shown in the UI.
            currentSerialNumber = serialResult.ParameterValue;
            UI.AsyncShowSerialNumber(currentSerialNumber);


            //フォルダ指定&ログファイル作成確認=>NGならエラー終了
            //出力フォルダ（FileOutputFolder）＆ファイル名情報＋作成テスト出力
            OutputLogs(NoticeLevel.Info, new ShowMessages("Checking log file generation.", "ファイル出力チェックを行います"));
            // File info is set and test creation is tried before the setting-mode command, so a
            // folder that fails the test stops the run ahead of that command.
            outputManager.SetOutputInfo(UI.FileOutputFolder,
                                        currentSerialNumber,
                                        adjustStartTime);
            if (!outputManager.CheckCreationOutputFile())
            {
                return PrePrepareResult.FileCreationError;
            }



            //ピロ制御パネル#PD送信=>NGならエラー終了
            OutputLogs(NoticeLevel.Info, new ShowMessages("Switching sensor to setting mode.", "セッティングモードに移行します"));
            Command.SharpPD switchSettingModeResult = Command.SharpPD.Send();

            if (switchSettingModeResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to switch to setting mode.", "#PDコマンドエラー：セッティングモードへの移行に失敗しました"));
                return PrePrepareResult.SettingModeError;
            }

            return PrePrepareResult.OK;
        }





        /// <summary>
        /// Reads the expected password from the sensor once, then keeps showing the input dialog
        /// until the entry matches or the user closes it without input, which gives Cancel. Each
        /// miss is classified for the next dialog: empty gives None, shorter than
        /// UserPasswordLength gives Short, longer gives Long, and the right length with wrong text
        /// gives Wrong. For example, a three-character entry against a longer required length gives
        /// Short.
        /// </summary>
        private PasswordAuthResult AuthenticatePassword()
        {
            // The only cancel check in this step; the dialog loop below ends only through a match
            // or the dialog itself.
            ThrowExceptionIfMainTaskCanceled();

            OutputLogs(NoticeLevel.Info, new ShowMessages("Verifying password.", "パスワード認証を行います"));
            //#CR送信＆レスポンスチェック
            Command.SharpCR passwordResult = Command.SharpCR.Send(Command.SharpCRParams.UserPassword);

            if (passwordResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain password.", "#CRコマンドエラー：パスワード取得に失敗しました"));

                return PasswordAuthResult.Error;
            }


            PasswordAuthResult authResult;
            // The match is exact, case-sensitive string equality with the sensor's reply.
            PasswordInput password = UI.ShowPasswordInputDialog();
            while (password.IsInputted)
            {
                //パスワード入力
                if (password.Password == passwordResult.ParameterValue)
                {
                    //照合成功なら成功終了
                    return PasswordAuthResult.OK;
                }
                else
                {
                    //照合失敗なら#CRや長さ不足などのエラーメッセージを動的に生成してパスワード再入力（毎回再取得は意味なし）
                    if (password.Password == string.Empty)
                    {
                        authResult = PasswordAuthResult.None;
                    }
                    else if (password.Password.Length < Command.CommandConfig.UserPasswordLength)
                    {
                        authResult = PasswordAuthResult.Short;
                    }
                    else if (password.Password.Length > Command.CommandConfig.UserPasswordLength)
                    {
                        authResult = PasswordAuthResult.Long;
                    }
                    else
                    {
                        authResult = PasswordAuthResult.Wrong;
                    }
                }
                password = UI.ShowPasswordInputDialog(authResult);
            }


            //キャンセル終了
            return PasswordAuthResult.Cancel;

        }




        /// <summary>
        /// Sets up a run and readies the sensor. It creates fresh result arrays and one Low
        /// calculator per channel, turns the adjusting flag on, reads and checks the current table,
        /// and sets the thresholds to the minimum and maximum contamination values. It then
        /// reboots, checks for lockout, enters setting mode again and enables DeveloperMode. Any
        /// failed command logs and returns false, with cancel checks between the steps.
        /// </summary>
        private bool PrepareAdjust()
        {
            // Replaced each run, so values from a previous run never mix with this one.
            resultValue = new ContamiValues(Config.MaxContamiChannel);
            lowAdjust = new ContamiAdjust[Config.MaxContamiChannel];

            //調整用インスタンスの初期化
            for (int i = 0; i < Config.MaxContamiChannel; i++)
            {
                // Channels are numbered from 1, while the array index i starts at 0.
                lowAdjust[i] = new ContamiAdjust(DASelectType.Low, i + 1);
            }




            ThrowExceptionIfMainTaskCanceled();

            //#CW 調整モード移行=>NGならエラー終了
            OutputLogs(NoticeLevel.Info, new ShowMessages("Starting the adjustment.", "調整のため、コンタミ調整フラグをONにします"));
            Command.SharpCW adjustModeResult = Command.SharpCW.Send(Command.SharpCWParams.ContamiAdjustingFlagSet, Command.CommandConfig.ContamiAdjustingStartValue);

            if (adjustModeResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to start adjustment.", "#CWコマンドエラー：コンタミ調整フラグをONにできませんでした"));
                return false;
            }


            ThrowExceptionIfMainTaskCanceled();

            //安全CRcコマンド=>NGならエラー終了
            OutputLogs(NoticeLevel.Info, new ShowMessages("Obtaining sensor parameters.", "センサからコンタミテーブル値を取得します"));
            //取得したコンタミの値くばり
            if (!ReadContamiTable(out resultValue.Low.preAdjust, out resultValue.High.preAdjust))
            {
                return false;
            }


            OutputLogs(NoticeLevel.Info, new ShowMessages("Checking sensor parameters.", "センサから取得したコンタミテーブル値のチェックを行います"));
            //異常値なら異常終了
            Func<int, bool> checkValue =
                (value) =>
                {
                    if (value == Config.IllegalContamiDAValue) return false;
                    return true;
                };
            for (int i = 0; i < Config.MaxContamiChannel; i++)
            {
                // One illegal value on either side of any channel fails the whole preparation.
                if (!(checkValue(resultValue.Low.preAdjust[i]) && checkValue(resultValue.High.preAdjust[i])))
                {
                    OutputLogs(NoticeLevel.Error, new ShowMessages("Illegal parameters detected.", "コンタミテーブルの読み込み値が異常です"));
                    return false;
                }
            }


            ThrowExceptionIfMainTaskCanceled();

            //表示
            for (int i = 0; i < Config.MaxContamiChannel; i++)
            {
                OutputParameters(ParameterType.PreAdjustValue, DASelectType.Low, i, resultValue.Low.preAdjust[i], true);
                OutputParameters(ParameterType.PreAdjustValue, DASelectType.High, i, resultValue.High.preAdjust[i], true);
            }




            ThrowExceptionIfMainTaskCanceled();

            //#CW 0 =>NGならエラー終了
            OutputLogs(NoticeLevel.Info, new ShowMessages("Updating sensor parameters.", "コンタミ判定値を変更します"));
            // Low goes to MinContamiValue and High to MaxContamiValue for the adjustment;
            // ResetParameters later writes WriteLowThreshold and WriteHighThreshold back.
            Command.SharpCW resetExecutionResult = Command.SharpCW.Send(Command.SharpCWParams.ContamiThresholdLow, Config.MinContamiValue);
            if (resetExecutionResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to update sensor parameter.", "#CWコマンドエラー：コンタミ判定値（LOW）を0に変更できませんでした"));
                return false;
            }

            //#CW 474 =>NGならエラー終了
            Command.SharpCW extremeExecutionResult = Command.SharpCW.Send(Command.SharpCWParams.ContamiThresholdHigh, Config.MaxContamiValue);
            if (extremeExecutionResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to update sensor parameter.", "#CWコマンドエラー：コンタミ判定値（HIGH）を474に変更できませんでした"));
                return false;
            }




            ThrowExceptionIfMainTaskCanceled();

            //#FE =>NGならエラー終了 & ロックアウトチェック
            if (!RebootSensor(new ShowMessages("Rebooting sensor to reflect new parameters.", "パラメータ設定を反映させるため、センサを再起動します"),
                               Config.LockoutCheckRebootWaitTime))
            {
                return false;
            }


            ThrowExceptionIfMainTaskCanceled();

            //#AR =>ロックアウト中ならエラー終了（調整できない。コンタミアラームはそのままにして終了）
            OutputLogs(NoticeLevel.Info, new ShowMessages("Checking sensor status.", "センサのロックアウトチェックを行います"));
            // Checked after the reboot, when the adjusting flag and thresholds written above are
            // already on the sensor.
            Command.SafetyAR01 lockoutResult = Command.SafetyAR01.Send();

            if (lockoutResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain sensor status.", "安全AR01コマンドエラー：ロックアウトステータスの取得に失敗しました"));
                return false;
            }
            if (lockoutResult.ReceivedLockoutStatus == Command.CommandConfig.SafetyARLockoutValue)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Sensor is in lockout state. Can not start adjustment.", "センサがロックアウトしています。調整を開始できません"));
                return false;
            }


            ThrowExceptionIfMainTaskCanceled();

            //ピロ制御パネル#PD送信=>NGならエラー終了
            OutputLogs(NoticeLevel.Info, new ShowMessages("Switching sensor to setting mode.", "セッティングモードに移行します"));
            // Setting mode is entered again because the sensor was rebooted and the connection
            // reopened since PrePrepareExecution sent #PD.
            Command.SharpPD switchSettingModeResult = Command.SharpPD.Send();

            if (switchSettingModeResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to switch to setting mode.", "#PDコマンドエラー：再起動後のセッティングモードへの移行に失敗しました"));
                return false;
            }



            ThrowExceptionIfMainTaskCanceled();

            //#CW DeveloperMode ON setter
            OutputLogs(NoticeLevel.Info, new ShowMessages("Changing sensor parameter.", "Developerモードを変更します"));
            // Stays enabled through the calculation; ResetParameters writes
            // DeveloperModeCalcDisableValue back and VerifyParameters checks it.
            Command.SharpCW developerModeResult = Command.SharpCW.Send(Command.SharpCWParams.DeveloperModeSet, Command.CommandConfig.DeveloperModeCalcEnableValue);

            if (developerModeResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to change sensor parameter.", "#CWコマンドエラー：DeveloperModeを9に変更できませんでした"));
                return false;
            }


            return true;
        }







        /// <summary>
        /// Reboots the sensor and reconnects on the same COM port. The connection's logging and
        /// state transitions are switched off across the disconnect and reconnect, so the forced
        /// disconnect does not move the application to a disconnected state or add connection logs.
        /// A modal wait form runs for waitTimeSec before reconnecting, and #IN confirms the link;
        /// if that fails, the connection is closed and the method returns false.
        /// </summary>
        private bool RebootSensor(ShowMessages message, int waitTimeSec)
        {
            OutputLogs(NoticeLevel.Info, message);

            //「#FE」送信
            Command.SafetyFE rebootResult = Command.SafetyFE.Send(SafetyFEParams.WriteConfirm);
            if (rebootResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to reboot sensor.", "安全FEコマンドエラー：センサの再起動に失敗しました"));
                return false;
            }


            // Placed before the connection flags change, so a cancel here leaves the connection
            // settings and the UI rebooting flag untouched.
            ThrowExceptionIfMainTaskCanceled();

            UI.IsRebooting = true;
            //再起動時はログを出さない（シスログに頻出するため）
            currentConnection.IsLogOutputEnable = false;
            currentConnection.IsSystemStateTransitEnable = false;

            //再起動前のCOMポート
            string comPort = currentConnection.CurrentCOMPort;
            //一旦切断
            currentConnection.Disconnect();

            //待機フォーム
            RebootWaitForm waitForm = new RebootWaitForm(ContinueStyle.Auto, waitTimeSec);
            // ContinueStyle.Auto with the given seconds; ShowDialog blocks the calling thread
            // until the form closes.
            waitForm.CountStart();
            waitForm.ShowDialog();


            //再接続
            currentConnection.Connect(comPort);

            // Re-enabled right after Connect returns, whether or not it connected; the #IN check
            // below is what decides success.
            currentConnection.IsLogOutputEnable = true;
            currentConnection.IsSystemStateTransitEnable = true;
            UI.IsRebooting = false;


            //再度#INを送信して接続OKかを確認する
            Command.SharpIN connectionCheckResult = Command.SharpIN.Send();
            // Connect's own outcome is not checked; this reply is the test that the sensor answers
            // again.
            if (connectionCheckResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to reconnect with sensor.", "#INコマンドエラー：再起動後の接続確認に失敗しました"));

                currentConnection.Disconnect();
                return false;
            }


            return true;
        }


        /// <summary>
        /// Reads the contamination DA table with one command and splits it into per-channel Low
        /// (digital A) and High (digital B) values. The out arrays are assigned first, as C#
        /// requires for out parameters, so they exist zero-filled on every early return.
        /// </summary>
        private bool ReadContamiTable(out int[] digitalAValues, out int[] digitalBValues)
        {
            digitalAValues = new int[Config.MaxContamiChannel];
            digitalBValues = new int[Config.MaxContamiChannel];


            ThrowExceptionIfMainTaskCanceled();


            // The whole table comes back in one reply, which is parsed below.
            Command.SafetyCR contamiTableResult = Command.SafetyCR.Send(Command.SafetyCRParams.ContamiDATable);

            if (contamiTableResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain parameters.", "安全CRコマンドエラー：コンタミテーブルの読み込みに失敗しました"));
                return false;
            }


            ThrowExceptionIfMainTaskCanceled();


            //読み込んだコンタミテーブルデータ取り出し
            if (!ExtractContamiValue(contamiTableResult.ReceivedValue, out digitalAValues, out digitalBValues))
            {
                //不明なコンタミテーブル値
                OutputLogs(NoticeLevel.Error, new ShowMessages("Illegal parameters detected.", "コンタミテーブルの読み込み値が異常です"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses the reply as fixed-width hex fields: channel i's A value is at field i and its B
        /// value at field i + MaxContamiChannel. For example, with a field width of 4 and two
        /// channels, "0006000B00100020" gives A = [6, 11] and B = [16, 32]. Parsing stops at the
        /// first field that is not hex and returns false, leaving later entries zero; with no
        /// channels the loop never runs and the result is false.
        /// </summary>
        private bool ExtractContamiValue(string receivedValue, out int[] digitalAContamiTableValue, out int[] digitalBContamiTableValue)
        {
            bool isSucceed = false;

            digitalAContamiTableValue = new int[Config.MaxContamiChannel];
            digitalBContamiTableValue = new int[Config.MaxContamiChannel];
            for (int i = 0; i < Config.MaxContamiChannel; i++)
            {
                bool isSuccess_Digital_A = Int32.TryParse(receivedValue.Substring(i * Command.CommandConfig.SafetyCRContamiValueLength,
                                                                                     Command.CommandConfig.SafetyCRContamiValueLength),
                                                    System.Globalization.NumberStyles.HexNumber, null, out int digital_A);

                bool isSuccess_Digital_B = Int32.TryParse(receivedValue.Substring((i + Config.MaxContamiChannel) * Command.CommandConfig.SafetyCRContamiValueLength,
                                                                                     Command.CommandConfig.SafetyCRContamiValueLength),
                                                    System.Globalization.NumberStyles.HexNumber, null, out int digital_B);
                if (isSuccess_Digital_A && isSuccess_Digital_B)
                {
                    digitalAContamiTableValue[i] = digital_A;
                    digitalBContamiTableValue[i] = digital_B;
                    isSucceed = true;
                }
                else
                {
                    isSucceed = false;
                    break;
                }
            }

            return isSucceed;
        }





        /// <summary>
        /// Calculates new values channel by channel, each with its own Low calculator. For every
        /// channel it stores the measured average and the Low DA value, derives High from the
        /// pre-adjust ratio and range-checks both. The first error or out-of-range channel logs and
        /// returns false, leaving later channels uncalculated.
        /// </summary>
        private bool AdjustMain()
        {
            OutputLogs(NoticeLevel.Info, new ShowMessages("Starting the adjustment.", "コンタミテーブル調整値の算出を開始します"));

            for (int i = 0; i < Config.MaxContamiChannel; i++)
            {
                //最小値調整
                lowAdjust[i].StartCalculation();     //非同期（メイン）処理
                ThrowExceptionIfMainTaskCanceled();
                if (lowAdjust[i].IsErrorOccured)
                {
                    OutputLogs(NoticeLevel.Error, new ShowMessages(lowAdjust[i].ErrorDetailMessage.Simple, "（Low側channel" + (i + 1).ToString() + "）" + lowAdjust[i].ErrorDetailMessage.Detail));
                    return false;
                }
                ThrowExceptionIfMainTaskCanceled();

                // decisionAverage is shown as the calculated contamination value; daValue becomes
                // the new Low entry, stored without its offset.
                resultValue.Low.calcContami[i] = lowAdjust[i].CalcResult.decisionAverage;

                OutputParameters(ParameterType.CalcContamiValue, DASelectType.Low, i, resultValue.Low.calcContami[i], true);
                resultValue.Low.final[i] = lowAdjust[i].CalcResult.daValue;
                // In this path the Low value passed in already carries its offset, and it is
                // compared against the raw pre-adjust values read from the sensor, offsets
                // included. The result carries the High offset, which is taken off here because
                // High.final is stored without it, as the write adds it.
                resultValue.High.final[i] = CalcHighNewValue(resultValue.Low.final[i] + Config.LowDAValueOffset[i],
                                                             resultValue.Low.preAdjust[i],
                                                             resultValue.High.preAdjust[i]) - Config.HighDAValueOffset[i];



                ThrowExceptionIfMainTaskCanceled();
                //異常値チェック
                Func<int, bool> checkValue =
                (value) =>
                {
                    if ((value < Config.MinContamiDAValue) || (value > Config.MaxContamiDAValue)) return false;
                    return true;
                };
                // Low is checked with its offset added, while High.final is checked as stored.
                if (!(checkValue(resultValue.Low.final[i] + Config.LowDAValueOffset[i]) && checkValue(resultValue.High.final[i])))
                {
                    OutputLogs(NoticeLevel.Error, new ShowMessages("Adjusted parameters are illegal.",
                                                                    "算出されたコンタミテーブル調整値が異常値です（Low=" + (resultValue.Low.final[i] + Config.LowDAValueOffset[i]).ToString() +
                                                                                                              " High=" + resultValue.High.final[i].ToString() + "）"));
                    // Even on failure, both values are output so the rejected numbers appear in
                    // the UI and the CSV data.
                    OutputParameters(ParameterType.FinalValue, DASelectType.Low, i, resultValue.Low.final[i], true);
                    OutputParameters(ParameterType.FinalValue, DASelectType.High, i, resultValue.High.final[i], true);
                    return false;
                }


                ThrowExceptionIfMainTaskCanceled();
                OutputParameters(ParameterType.FinalValue, DASelectType.Low, i, resultValue.Low.final[i], true);
                OutputParameters(ParameterType.FinalValue, DASelectType.High, i, resultValue.High.final[i], true);
            }
            return true;
        }

        /// <summary>
        /// A variant of AdjustMain that runs one calculator, created with channel 0, for all
        /// channels and then matches its results to channels by number. Each match is stored on the
        /// lowAdjust object that PrepareAdjust created, so PrepareAdjust must have run first. The
        /// rest of each channel's handling follows AdjustMain.
        /// </summary>
        private bool NewAdjustMain()
        {
            OutputLogs(NoticeLevel.Info, new ShowMessages("Starting the adjustment.", "コンタミテーブル調整値の算出を開始します"));

            ContamiAdjust adjust = new ContamiAdjust(DASelectType.Low, 0);
            adjust.StartCalculation();     //非同期（メイン）処理
            ThrowExceptionIfMainTaskCanceled();
            for (int i = 0; i < Config.MaxContamiChannel; i++)
            {

                // Takes the first result whose channel equals i + 1, the channel number for index
                // i.
                lowAdjust[i].CalcResult = adjust.NewCalcResult.FirstOrDefault(x => x.channel == (i + 1));
                if (lowAdjust[i].IsErrorOccured)
                {
                    OutputLogs(NoticeLevel.Error, new ShowMessages(lowAdjust[i].ErrorDetailMessage.Simple, "（Low側channel" + (i + 1).ToString() + "）" + lowAdjust[i].ErrorDetailMessage.Detail));
                    return false;
                }


                resultValue.Low.calcContami[i] = lowAdjust[i].CalcResult.decisionAverage;
                OutputParameters(ParameterType.CalcContamiValue, DASelectType.Low, i, resultValue.Low.calcContami[i], true);

                resultValue.Low.final[i] = lowAdjust[i].CalcResult.daValue;
                //High側の値を新たに算出（Low側新調整値変化に比例）＆オフセットを引いた値（＝調整前の値）を参照している
                resultValue.High.final[i] = CalcHighNewValue(resultValue.Low.final[i],
                                                             resultValue.Low.preAdjust[i] - Config.LowDAValueOffset[i],
                                                             resultValue.High.preAdjust[i] - Config.HighDAValueOffset[i]);



                ThrowExceptionIfMainTaskCanceled();
                //異常値チェック
                Func<int, bool> checkValue =
                (value) =>
                {
                    if ((value < Config.MinContamiDAValue) || (value > Config.MaxContamiDAValue)) return false;
                    return true;
                };
                if (!(checkValue(resultValue.Low.final[i] + Config.LowDAValueOffset[i]) && checkValue(resultValue.High.final[i])))
                {
                    OutputLogs(NoticeLevel.Error, new ShowMessages("Adjusted parameters are illegal.",
                                                                    "算出されたコンタミテーブル調整値が異常値です（Low=" + (resultValue.Low.final[i] + Config.LowDAValueOffset[i]).ToString() +
                                                                                                              " High=" + resultValue.High.final[i].ToString() + "）"));
                    OutputParameters(ParameterType.FinalValue, DASelectType.Low, i, resultValue.Low.final[i], true);
                    OutputParameters(ParameterType.FinalValue, DASelectType.High, i, resultValue.High.final[i], true);
                    return false;
                }


                ThrowExceptionIfMainTaskCanceled();
                OutputParameters(ParameterType.FinalValue, DASelectType.Low, i, resultValue.Low.final[i], true);
                OutputParameters(ParameterType.FinalValue, DASelectType.High, i, resultValue.High.final[i], true);
            }

            ThrowExceptionIfMainTaskCanceled();
            return true;
        }



        /// <summary>
        /// 新たなHigh側のDA値を算出する
        /// （Low:High=調整前の値:調整前の値　＝　Low:High=調整後の値:新調整値　から比例算出）
        /// </summary>
        /// <param name="lowNewOffsetValue">Low側新調整値</param>
        /// <param name="lowOldValue">Low側調整前値</param>
        /// <param name="highOldValue">High側調整前値</param>
        /// <returns></returns>
        private int CalcHighNewValue(int lowNewOffsetValue, int lowOldValue, int highOldValue)
        {
            // Scales the old High by the ratio of new Low to old Low in double, then truncates
            // toward zero on the cast. For example, new Low 101, old Low 100 and old High 33 give
            // 101 × 33 / 100 = 33.33, so 33.
            return (int)((double)lowNewOffsetValue * highOldValue / lowOldValue);
        }


        /// <summary>
        /// Builds the whole table as hex text and range-checks it before any flash command, so an
        /// out-of-range value ends the step with nothing sent. It then runs the flash sequence in
        /// order: start (FS), table write (CW), CRC recalculation (CC) and end without reboot (FE).
        /// The first failing command returns false and the later ones are not sent.
        /// </summary>
        private bool WriteContamiTable()
        {
            OutputLogs(NoticeLevel.Info, new ShowMessages("Updating adjusted parameters in sensor.", "コンタミテーブル調整値をセンサに書き込みます"));


            ThrowExceptionIfMainTaskCanceled();

            //エンディアンに注意
            string writeValue = "";     //例）0006000B
            int arrayIndex = 0;
            // Low entries go first, in channel order, with each channel's offset added back,
            // matching the A-then-B order that ExtractContamiValue reads.
            foreach (int rawLow in resultValue.Low.final)
            {
                // arrayIndex pairs each value with its channel's offset, since foreach gives no
                // index.
                int lowValue = rawLow + Config.LowDAValueOffset[arrayIndex++];
                if ((lowValue >= Config.MinContamiDAValue) && (lowValue <= Config.MaxContamiDAValue))
                {
                    // Four uppercase hex digits; for example, a value of 11 becomes 000B.
                    writeValue += lowValue.ToString("X4");
                }
                else
                {
                    OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to check adjusted parameters.", "オフセットを適用したLow側DA値が不正です（" + lowValue.ToString() + "）"));
                    return false;
                }

            }
            // Reset so the High entries start again at channel 1's offset.
            arrayIndex = 0;
            foreach (int rawHigh in resultValue.High.final)
            {
                int highValue = rawHigh + Config.HighDAValueOffset[arrayIndex++];
                if ((highValue >= Config.MinContamiDAValue) && (highValue <= Config.MaxContamiDAValue))
                {
                    writeValue += highValue.ToString("X4");
                }
                else
                {
                    OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to check adjusted parameters.", "オフセットを適用したHigh側DA値が不正です（" + highValue.ToString() + "）"));
                    return false;
                }

            }

            //コンタミ値2を使わずに0をプリフィル
            writeValue += new string('0', Command.CommandConfig.SafetyCWCorrectionDataLength -
                                           Command.CommandConfig.SafetyCRContamiValueLength * 2 * Config.MaxContamiChannel);



            ThrowExceptionIfMainTaskCanceled();

            //安全FSコマンド
            OutputLogs(NoticeLevel.Info, new ShowMessages("Updating parameters in sensor.", "コンタミテーブルのFlash書き込みを開始します"));
            Command.SafetyFS updateStartResult = Command.SafetyFS.Send();
            if (updateStartResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to update parameters in sensor.", "安全FSコマンドエラー：Flash書き込み開始が失敗しました"));
                return false;
            }

            //安全CWコマンド
            OutputLogs(NoticeLevel.Info, new ShowMessages("Updating.", "コンタミテーブルをFlash書き込みしています"));
            // One command carries the Low entries, the High entries and the zero padding.
            Command.SafetyCW updateTableResult = Command.SafetyCW.Send(Command.SafetyCWParams.ContamiDATable, writeValue);
            if (updateTableResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to update parameters in sensor.", "安全CWコマンドエラー：コンタミテーブルのFlash書き込みが失敗しました"));
                return false;
            }

            //安全CCコマンド
            OutputLogs(NoticeLevel.Info, new ShowMessages("Updating.", "CRCを再計算します"));
            Command.SafetyCC updateCRCResult = Command.SafetyCC.Send();
            if (updateCRCResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to update parameters in sensor.", "安全CCコマンドエラー：CRC再計算コマンドが失敗しました"));
                return false;
            }

            //安全FEコマンド（RB無し）
            OutputLogs(NoticeLevel.Info, new ShowMessages("Finalizing parameter update.", "コンタミテーブルのFlash書き込みを終了しています"));
            Command.SafetyFE updateEndResult = Command.SafetyFE.Send(SafetyFEParams.WriteEndWithoutReboot);
            if (updateEndResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to finalize parameter update.", "安全FEコマンドエラー：コンタミテーブルのFlash書き込み終了処理が失敗しました"));
                return false;
            }


            ThrowExceptionIfMainTaskCanceled();
            return true;
        }


        /// <summary>
        /// Reads the table back after writing, checks that every value is in range and equals the
        /// stored final plus its offset, then runs one contamination check per channel and side,
        /// Low first, then High. It returns false on the first range, verify or check error.
        /// Whether the check averages are valid is not decided here; that is passed only to the
        /// display and judged later by IsCheckCompleted.
        /// </summary>
        private bool CheckContamiValue()
        {
            ThrowExceptionIfMainTaskCanceled();


            OutputLogs(NoticeLevel.Info, new ShowMessages("Verifying parameters in sensor.", "センサに書き込んだコンタミテーブル値を読み出し確認します"));
            //安全CRcコマンド=>NGならエラー終了
            if (!ReadContamiTable(out int[] digitalAValues, out int[] digitalBValues))
            {
                return false;
            }


            //値おかしければエラー
            Func<int, bool> isLegal =
                (value) =>
                {
                    if ((value < Config.MinContamiDAValue) || (value > Config.MaxContamiDAValue)) return false;
                    return true;
                };
            for (int i = 0; i < Config.MaxContamiChannel; i++)
            {
                if (!isLegal(digitalAValues[i]) || !isLegal(digitalBValues[i]))
                {
                    OutputLogs(NoticeLevel.Error, new ShowMessages("Adjust parameters are illegal.", "コンタミテーブルの読み込み値が異常です（channel:" + (i + 1) + " Low=" + digitalAValues[i] + " High=" + digitalBValues[i] + "）"));
                    return false;
                }
                // Verification is exact: the sensor must hold final plus offset for both sides.
                if (digitalAValues[i] != (resultValue.Low.final[i] + Config.LowDAValueOffset[i]) || digitalBValues[i] != (resultValue.High.final[i] + Config.HighDAValueOffset[i]))
                {
                    OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to verify parameters.", "コンタミテーブル読み込み値のベリファイエラーです"));
                    return false;
                }
            }



            ThrowExceptionIfMainTaskCanceled();


            //コンタミチェック
            for (int i = 0; i < Config.MaxContamiChannel; i++)
            {
                // The checks are built from the read-back values, not from resultValue, so they
                // test what the sensor actually holds.
                digitalACheck[i] = new ContamiCheck(DASelectType.Low, i + 1, digitalAValues[i]);
                digitalBCheck[i] = new ContamiCheck(DASelectType.High, i + 1, digitalBValues[i]);
            }
            OutputLogs(NoticeLevel.Info, new ShowMessages("Checking parameters.", "コンタミ値のチェックを開始します"));

            foreach (ContamiCheck check in digitalACheck)
            {
                check.StartCalculation();
                if (check.IsErrorOccured)
                {
                    OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to check Channel " + check.CheckResult.channel + ".", "（Low側channel" + check.CheckResult.channel + "）" + check.ErrorDetailMessage.Detail));
                    return false;
                }

                // CheckResult.channel is 1-based, so 1 is subtracted to get the display index.
                OutputParameters(ParameterType.CheckContamiValue, DASelectType.Low, check.CheckResult.channel - 1, check.CheckResult.checkAverage, check.CheckResult.IsValidValue);
            }


            ThrowExceptionIfMainTaskCanceled();

            foreach (ContamiCheck check in digitalBCheck)
            {
                check.StartCalculation();
                if (check.IsErrorOccured)
                {
                    OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to check Channel " + check.CheckResult.channel + ".", "（High側channel" + check.CheckResult.channel + "）" + check.ErrorDetailMessage.Detail));
                    return false;
                }
                OutputParameters(ParameterType.CheckContamiValue, DASelectType.High, check.CheckResult.channel - 1, check.CheckResult.checkAverage, check.CheckResult.IsValidValue);
            }







            return true;
        }


        /// <summary>
        /// True only when every Low and High check result is valid; &amp;= evaluates all of them
        /// rather than stopping at the first invalid one. It relies on CheckContamiValue having
        /// filled both arrays for this run.
        /// </summary>
        private bool IsCheckCompleted()
        {
            bool isSuccess = true;
            foreach (ContamiCheck check in digitalACheck)
            {
                isSuccess &= check.CheckResult.IsValidValue;
            }
            foreach (ContamiCheck check in digitalBCheck)
            {
                isSuccess &= check.CheckResult.IsValidValue;
            }

            return isSuccess;
        }

        /// <summary>
        /// Restores the sensor after the run. It resets the reserved parameters and DeveloperMode,
        /// verifies them by reading back, turns the adjusting flag off and reboots with
        /// RebootWaitTime. Each step must succeed before the next one is sent.
        /// </summary>
        private bool ClearParameters()
        {
            ThrowExceptionIfMainTaskCanceled();

            OutputLogs(NoticeLevel.Info, new ShowMessages("Finalizing adjustment.", "Reservedパラメータのリセット、DeveloperModeの復帰を行います"));

            //Reservedパラメータのリセット
            if (!(ResetParameters()))
            {
                return false;
            }


            OutputLogs(NoticeLevel.Info, new ShowMessages("Finalizing adjustment.", "クリアしたパラメータのベリファイを行います"));

            //リセットパラメータがちゃんとリセットされているかベリファイ
            if (!(VerifyParameters()))
            {
                return false;
            }



            OutputLogs(NoticeLevel.Info, new ShowMessages("Finalizing adjustment.", "コンタミ調整フラグをOFFにします"));


            //#CW
            Command.SharpCW adjustModeResult = Command.SharpCW.Send(Command.SharpCWParams.ContamiAdjustingFlagSet, Command.CommandConfig.ContamiAdjustingEndValue);

            if (adjustModeResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to finalize adjustment.", "#CWコマンドエラー：コンタミ調整フラグをOFFにできませんでした"));
                return false;
            }

            //#FE
            if (!RebootSensor(new ShowMessages("Rebooting sensor to reflect parameters.", "パラメータ設定を反映させるため、センサを再起動します"),
                               Config.RebootWaitTime))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes back the reset values of the reserved parameters and disables DeveloperMode. A
        /// failed write among the first five is only logged and the method goes on;
        /// VerifyParameters, which ClearParameters runs next, catches it on read-back. Only a
        /// failed DeveloperMode write returns false here.
        /// </summary>
        private bool ResetParameters()
        {
            //リセットパラメータ値のリセット
            //「#CW1008=0000」安全機能ユーザ設定値Reserved1/アプリ動作設定1/コンタミ閾値（LOW）
            Command.SharpCW resetExecutionResult = Command.SharpCW.Send(Command.SharpCWParams.ContamiThresholdLow, Config.WriteLowThreshold);
            if (resetExecutionResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to reset sensor parameter.", "#CWコマンドエラー：Reserved1パラメータ（コンタミ閾値（LOW）の再設定に失敗しました）"));
                //設定閾値をコンソール出力に記録するだけ
            }

            //「#CW10D0=0474」安全機能ユーザ設定値Reserved2/アプリ動作設定1/コンタミ閾値（HIGH）
            Command.SharpCW extremeExecutionResult = Command.SharpCW.Send(Command.SharpCWParams.ContamiThresholdHigh, Config.WriteHighThreshold);
            if (extremeExecutionResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to reset sensor parameter.", "#CWコマンドエラー：Reserved2パラメータ（コンタミ閾値（HIGH）の再設定に失敗しました）"));
            }


            //「#CW1118=0」安全機能ユーザ設定値Reserved3/アプリ動作設定2/make modelNumber
            Command.SharpCW modelNumberExecutionResult = Command.SharpCW.Send(Command.SharpCWParams.Reserved3, Config.ContamiCheckParamsResetValue);
            if (modelNumberExecutionResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to reset sensor parameter.", "#CWコマンドエラー：Reserved3パラメータの再設定(0)に失敗しました"));
            }

            //「#CW1120=0」安全機能ユーザ設定値Reserved4/アプリ動作設定2/コンタミチャンネル設定
            Command.SharpCW contamiChannelExecutionResult = Command.SharpCW.Send(Command.SharpCWParams.ContamiChannelSet, Config.ContamiCheckParamsResetValue);
            if (contamiChannelExecutionResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to reset sensor parameter.", "#CWコマンドエラー：Reserved4パラメータの再設定(0)に失敗しました"));
            }

            //「#CW1130=0」安全機能ユーザ設定値Reserved5/アプリ動作設定2/コンタミDA値設定
            Command.SharpCW decidedDigitalValueExecutionResult = Command.SharpCW.Send(Command.SharpCWParams.DAValueSet, Config.ContamiCheckParamsResetValue);
            if (decidedDigitalValueExecutionResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to reset sensor parameter.", "#CWコマンドエラー：Reserved5パラメータの再設定(0)に失敗しました"));
            }


            //「#CW4361=0」アプリ動作設定3/Developerモード変更
            Command.SharpCW developerModeResult = Command.SharpCW.Send(Command.SharpCWParams.DeveloperModeSet, Command.CommandConfig.DeveloperModeCalcDisableValue);

            if (developerModeResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to reset sensor parameter.", "#CWコマンドエラー：DeveloperModeを0に変更できませんでした"));
                return false;
            }


            return true;
        }


        /// <summary>
        /// Reads back each value that ResetParameters wrote and compares it as text with the
        /// expected value formatted by the matching CommandConfig format. A reply that is
        /// numerically equal but formatted differently therefore still fails. The first read or
        /// compare failure logs and returns false.
        /// </summary>
        private bool VerifyParameters()
        {
            //リセットした値が戻っているかベリファイ
            //ベリファイ対象パラメータ 「#CR1008=0000」安全機能ユーザ設定値Reserved1/アプリ動作設定1/コンタミ閾値（LOW）
            Command.SharpCR resetExecutionResult = Command.SharpCR.Send(Command.SharpCRParams.ContamiThresholdLow);

            if (resetExecutionResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain sensor parameter.", "#CRコマンドエラー：Reserved1パラメータの読み出しに失敗しました"));
                return false;
            }
            if (resetExecutionResult.ParameterValue != Config.WriteLowThreshold.ToString(Command.CommandConfig.ContamiThresholdParamsLength))
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to verify sensor parameter.", "Reserved1パラメータが正常にリセットされませんでした"));
                return false;
            }


            //ベリファイ対象パラメータ 「#CR10D0=0474」安全機能ユーザ設定値Reserved2/アプリ動作設定1/コンタミ閾値（HIGH）
            Command.SharpCR extremeExecutionResult = Command.SharpCR.Send(Command.SharpCRParams.ContamiThresholdHigh);
            if (extremeExecutionResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain sensor parameter.", "#CRコマンドエラー：Reserved2パラメータの読み出しに失敗しました"));
                return false;
            }
            if (extremeExecutionResult.ParameterValue != Config.WriteHighThreshold.ToString(Command.CommandConfig.ContamiThresholdParamsLength))
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to verify sensor parameter.", "Reserved2パラメータが正常にリセットされませんでした"));
                return false;
            }


            //ベリファイ対象パラメータ 「#CR1118=0」安全機能ユーザ設定値Reserved3/アプリ動作設定2/make modelNumber
            Command.SharpCR modelNumberExecutionResult = Command.SharpCR.Send(Command.SharpCRParams.Reserved3);
            if (modelNumberExecutionResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain sensor parameter.", "#CRコマンドエラー：Reserved3パラメータの読み出しに失敗しました"));
                return false;
            }
            if (modelNumberExecutionResult.ParameterValue != (Config.ContamiCheckParamsResetValue.ToString(Command.CommandConfig.ContamiChannelSetParamLength)))
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to verify sensor parameter.", "Reserved3パラメータが正常にリセットされませんでした"));
                return false;
            }


            //ベリファイ対象パラメータ 「#CR1120=0」安全機能ユーザ設定値Reserved4/アプリ動作設定2/コンタミチャンネル設定
            Command.SharpCR contamiChannelExecutionResult = Command.SharpCR.Send(Command.SharpCRParams.ContamiChannel);
            if (contamiChannelExecutionResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain sensor parameter.", "#CRコマンドエラー：Reserved4パラメータの読み出しに失敗しました"));
                return false;
            }
            if ((contamiChannelExecutionResult.ParameterValue != Config.ContamiCheckParamsResetValue.ToString(Command.CommandConfig.ContamiChannelSetParamLength)))
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to verify sensor parameter.", "Reserved4パラメータが正常にリセットされませんでした"));
                return false;
            }



            //ベリファイ対象パラメータ 「#CR1130=0」安全機能ユーザ設定値Reserved5/アプリ動作設定2/コンタミDA値設定
            Command.SharpCR decidedDigitalValueExecutionResult = Command.SharpCR.Send(Command.SharpCRParams.DAValue);
            if (decidedDigitalValueExecutionResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain sensor parameter.", "#CRコマンドエラー：Reserved5パラメータの読み出しに失敗しました"));
                return false;
            }
            if (decidedDigitalValueExecutionResult.ParameterValue != Config.ContamiCheckParamsResetValue.ToString(Command.CommandConfig.DAValueSetParamLength))
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to verify sensor parameter.", "Reserved5パラメータが正常にリセットされませんでした"));
                return false;
            }



            //ベリファイ対象パラメータ アプリ動作設定3/Developerモード値読出し
            Command.SharpCR developerModeResult = Command.SharpCR.Send(Command.SharpCRParams.DeveloperMode);

            if (developerModeResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain sensor parameter.", "#CRコマンドエラー：DeveloperModeの読み出しに失敗しました"));
                return false;
            }
            if (developerModeResult.ParameterValue != (Command.CommandConfig.DeveloperModeCalcDisableValue.ToString(Command.CommandConfig.DeveloperModeChangeParamLength)))
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to verify sensor parameter.", "#CRコマンドエラー：DeveloperModeが正常に初期化されませんでした"));
                return false;
            }

            return true;
        }







        /// <summary>
        /// Sends one value to the UI and to the CSV data together, so both hold the same
        /// parameters; isValidValue goes only to the UI.
        /// </summary>
        private void OutputParameters(ParameterType type, DASelectType DAType, int innerChannel, int value, bool isValidValue)
        {
            UI.AsyncShowParameters(type, DAType, innerChannel, value, isValidValue);
            outputManager.AddCSVData(type, DAType, innerChannel, value);

        }
        /// <summary>
        /// Shows a message in the UI and appends it to the detail log; this is the log callback
        /// handed to the connection, the adjust states and the contamination data classes.
        /// </summary>
        private void OutputLogs(NoticeLevel level, ShowMessages messages)
        {
            UI.AsyncShowLogs(level, messages);
            outputManager.AddDetailLog(level, messages);
        }






        //--------------------------------------------------------------------







        private void WaitDualScanMode()
        {
            // Counts down from DualScanWaitTime with a one-second sleep per step, so it waits that
            // many seconds. The dot string shrinks each second: with a wait of 3, three dots, then
            // two, then one. These messages go to the UI only, not to the detail log, because
            // UI.AsyncShowLogs is called directly.
            for (int i = Config.DualScanWaitTime; i > 0; i--)
            {
                ThrowExceptionIfMainTaskCanceled();

                UI.AsyncShowLogs(NoticeLevel.Info, new ShowMessages("Preparing sensor to start adjustment" + new String('.', i), "DualScanモード待ち：残り" + i + "秒"));

                System.Threading.Thread.Sleep(1 * 1000);
            }
        }


        /// <summary>
        /// Saves the sensor's current channel and DA value, runs the circuit-board calculation,
        /// waits for it and writes the saved values back. Both saved values are parsed as hex, so a
        /// reply of "1A" becomes 26. A read or parse failure returns false before the calculation
        /// starts, while a failed restore write is only logged and the method still returns true.
        /// </summary>
        private bool CircuitBoardCheckCalculation()
        {
            OutputLogs(NoticeLevel.Info, new ShowMessages("Starting the Contami.", "コンタミ受光素子の判定を開始します"));
            circuitBoardCheck = new CircuitBoardCheck();
            //現在のチャンネルと値の取得
            Command.SharpCR channelResult = Command.SharpCR.Send(Command.SharpCRParams.ContamiChannel);

            if (channelResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain sensor parameter.", "#CRコマンドエラー：Reserved4パラメータの読み出しに失敗しました"));
                return false;
            }
            if (int.TryParse(channelResult.ParameterValue, System.Globalization.NumberStyles.HexNumber, null, out int channel))
            {
                _sensorChannel = channel;
            }
            else
            {
                // A reply that is not hex returns false without a log line.
                return false;
            }
            Command.SharpCR daValueResult = Command.SharpCR.Send(Command.SharpCRParams.DAValue);
            if (daValueResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to obtain sensor parameter.", "#CRコマンドエラー：Reserved5パラメータの読み出しに失敗しました"));
                return false;
            }
            if (int.TryParse(daValueResult.ParameterValue, System.Globalization.NumberStyles.HexNumber, null, out int daValue))
            {
                _sensorDAValue = daValue;
            }
            else
            {
                return false;
            }

            //受光素子回路判定ロジック
            circuitBoardCheck.StartCalculation();     //非同期（メイン）処理
            ThrowExceptionIfMainTaskCanceled();

            // Returning here skips the restore writes below, so the saved channel and DA value are
            // not written back on this path.
            if (circuitBoardCheck.IsErrorOccured)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed Contami Check", "コンタミ受光素子判定エラー"));
                return false;
            }
            // The restore writes follow only after Wait returns.
            circuitBoardCheck.Wait();

            //値もとに戻す
            //チャンネル回復
            Command.SharpCW resetChannelResult = Command.SharpCW.Send(Command.SharpCWParams.ContamiChannelSet, _sensorChannel);

            if (resetChannelResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to  sensor parameter.", "#CWコマンドエラー：Reserved4パラメータの設定" + _sensorChannel + ")に失敗しました"));
            }
            //値回復
            Command.SharpCW resetValueResult = Command.SharpCW.Send(Command.SharpCWParams.DAValueSet, _sensorDAValue);

            if (resetValueResult.CommunicationStatus != Command.CommunicationStatus.OK)
            {
                OutputLogs(NoticeLevel.Error, new ShowMessages("Failed to  sensor parameter.", "#CWコマンドエラー：Reserved5パラメータの再設定(" + _sensorDAValue + ")に失敗しました"));
            }

            return true;
        }
    }
}
