namespace BRIVETEC
{
    /// <summary>
    /// Holder of Adjustment Values for  Opitical Channel (Low + High)
    /// </summary>
    public struct ContamiValues
    {
        /// <summary>
        /// Project values for Low Channel
        /// </summary>
        public ContamiOutputValues Low;

        /// <summary>
        /// Project Values for High Channel
        /// </summary>
        public ContamiOutputValues High;

        /// <summary>
        /// Constructor for initialization
        /// </summary>
        /// <param name="size">Number of Reconstruction Grae</param>
        public ContamiValues(int size)
        {
            // Low and High each get their own arrays of the same size, so both channels index
            // alike; a default ContamiValues leaves every array null.
            Low = new ContamiOutputValues(size);
            High = new ContamiOutputValues(size);
        }
    }
}
