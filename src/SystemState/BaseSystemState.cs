/*
 * Base for the application's states. Each state is a single shared instance that exposes whether
 * new requests or cancels are allowed. A state's Transit either returns itself to ignore a request
 * or calls TransitState, which maps the target ApplicationState to that state's shared instance.
 * Change pushes the state's button and label settings through the static UI, which must be set
 * before any Change call.
 */
using System;

namespace BRIVETEC.SystemState
{
    internal abstract class BaseSystemState
        : ISystemState
    {
        /// <summary>
        /// UIスレッド外からの操作が可能なFormのインターフェースです
        /// </summary>
        public static IOpticalWindowAdjusterForm UI { protected get; set; }
        /// <summary>
        /// ユーザからの追加要求応答の可否を示します
        /// </summary>
        public abstract bool IsExecutable { get; protected set; }
        /// <summary>
        /// 中止要求の可否を示します
        /// </summary>
        public abstract bool IsCancelable { get; protected set; }

        /// <summary>
        /// 現在のSystem実行状態から新規状態へ変更します
        /// </summary>
        /// <param name="nextState">新規状態</param>
        /// <returns>規定値またはInternalException</returns>
        public abstract ISystemState Transit(ApplicationState nextState);

        /// <summary>
        /// 各状態に対して応じて、ボタンとテキスト表示とIsAdjustingの状態を変化させる
        /// ボタンの変化あっても、表示スレッド（UI）はThreadStaticなため、BeginInvokeメソッド
        /// でUIスレッドに切り替える。
        /// </summary>
        public abstract void Change();
        
        /// <summary>
        /// 新規Stateの生成
        /// </summary>
        /// <param name="nextState"></param>
        /// <returns></returns>
        protected ISystemState TransitState(ApplicationState nextState)
        {
            // 状態遷移先を取得
            ISystemState retNextState;
            // Because GetState returns shared instances, a transit to the same state returns the
            // very same object.
            switch (nextState)
            {
                case ApplicationState.Connected:
                    {
                        retNextState = ConnectedState.GetState();
                        break;
                    }
                case ApplicationState.Disconnected:
                    {
                        retNextState = DisconnectedState.GetState();
                        break;
                    }
                case ApplicationState.Calculating:
                    {
                        retNextState = CalculatingState.GetState();
                        break;
                    }
                case ApplicationState.Stopping:
                    {
                        retNextState = StoppingState.GetState();
                        break;
                    }
                case ApplicationState.InternalError:
                    {
                        retNextState = InternalErrorState.GetState();
                        break;
                    }
                default:
                    {
                        // Any ApplicationState value without a case here, such as a value cast
                        // from an out-of-range integer, throws InvalidOperationException.
                        throw new InvalidOperationException();
                    }
            }

            return retNextState;
        }
    }
}
