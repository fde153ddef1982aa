namespace BRIVETEC
{
    /// <summary>
    /// Struce That Holds the Password Obtained From Password Form
    /// </summary>
    public struct PasswordInput
    {
        /// <summary>
        /// 入力されたか否か
        /// </summary>
        public readonly bool IsInputted;
        /// <summary>
		/// 入力されたパスワード
		/// </summary>
        public readonly string Password;

        #region Constructors

        /// <summary>
        /// Constructor for initialization.
        /// </summary>
        public PasswordInput(bool isInputted, string password)
        {
            // Password is stored whatever IsInputted says, so check IsInputted before trusting
            // Password; a default instance reads as not inputted with a null password.
            this.IsInputted = isInputted;
            this.Password = password;
        }
        #endregion
    }
}
