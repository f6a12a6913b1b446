namespace RehearseMode
{
    using PRIRORA.SolraLor;

    using PRIRORA.Severity;

    /// <summary>A control factory token.</summary>
    internal class ControlFactoryAspectToken
    {
        /// <summary>Gets or sets the input.</summary>
        /// <value>The input.</value>
        public Address Input { get; set; }

        /// <summary>Gets or sets the output.</summary>
        /// <value>The output.</value>
        public Address Output { get; set; }
    }
}
