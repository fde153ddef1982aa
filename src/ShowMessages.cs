namespace BRIVETEC
{
    /// <summary>
    /// Struce that holds messages to be displayed on error messages
    /// </summary>
    struct ShowMessages
    {
        /// <summary>
        /// a simple message
        /// </summary>
        public readonly string Simple;
        /// <summary>
        /// a detailed message
        /// </summary>
        public readonly string Detail;

        #region Constructors

        /// <summary>
        /// Constructor for initialization
        /// </summary>
        /// <param name="simpleMessage"></param>
        /// <param name="detailMessage"></param>
        public ShowMessages(string simpleMessage, string detailMessage)
        {
            // Both fields are readonly, so the pair is fixed once built; a default instance leaves
            // both null, so callers reading Simple or Detail must allow for that.
            this.Simple = simpleMessage;
            this.Detail = detailMessage;
        }
        #endregion
    }
}
