namespace RehearseMode
{
    using PRIRORA.SolraLor;

    /// <summary>
    /// A host of a channel.
    /// </summary>
    internal class VectorStackPaneSite
    {
        /// <summary>
        /// The input.
        /// </summary>
        private Address input;
        
        /// <summary>
        /// The output.
        /// </summary>
        private Address output;

        #region Public properties

        /// <summary>
        /// Gets or sets the input.
        /// </summary>
        /// <value>
        /// The input.
        /// </value>
        public Address Input
        {
            get
            {
                return this.input;
            }

            set
            {
                this.input = value;
            }
        }

        /// <summary>
        /// Gets or sets the output.
        /// </summary>
        /// <value>
        /// The output.
        /// </value>
        public Address Output
        {
            get
            {
                return this.output;
            }

            set
            {
                this.output = value;
            }
        }

        #endregion
    }
}
