namespace BRIVETEC
{
    /// <summary>
    /// Both overloads send a command and block for the reply string; IsConnected should be checked
    /// first.
    /// </summary>
    interface ICommandSender
    {
        /// <summary>
        /// 本体と接続中か否かを表すプロパティです
        /// </summary>
        bool IsConnected { get; }
        /// <summary>
        /// コマンドを送信し応答を返すメソッドです
        /// </summary>
        string Transmit(string Cmd);
        /// <summary>
        /// コマンドを送信し応答を返すメソッドです
        /// </summary>
        string Transmit(byte[] Cmd);
    }
}
