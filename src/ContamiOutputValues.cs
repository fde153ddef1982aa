namespace BRIVETEC
{
    /// <summary>
    /// Holder of Preadjustment Values for Optical Channel
    /// </summary>
    public struct ContamiOutputValues
    {
        /// <summary>
        /// Pre Adjustment Adjusted Values
        /// </summary>
        public int[] preAdjust;

        /// <summary>
        /// Final Adjusted Values
        /// </summary>
        public int[] final;

        /// <summary>
        /// Calucualted Volume of Contamination
        /// </summary>
        public int[] calcContami;

        /// <summary>
        /// Measured Volume of Contamination
        /// </summary>
        public int[] checkContami;

        /// <summary>
        /// Constuctor for initialization
        /// </summary>
        /// <param name="size">Number of Reconstruction Grade</param>
        public ContamiOutputValues(int size)
        {
            // All four arrays share one length, so one index addresses the same grade across
            // preAdjust, final, calcContami and checkContami. A negative size throws
            // OverflowException; zero gives empty arrays. The struct copies share these arrays,
            // not their contents.
            preAdjust = new int[size];
            final = new int[size];
            calcContami = new int[size];
            checkContami = new int[size];
        }
    }
}
