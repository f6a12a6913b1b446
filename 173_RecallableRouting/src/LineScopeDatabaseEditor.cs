namespace RecallableRouting
{
    using PRIRORA.UtilsLib;

    using System.Text;

    /// <summary>
    /// Short-hand notation for routing.
    /// </summary>
    internal class LineScopeDatabaseEditor
    {
        /// <summary>
        /// The source.
        /// </summary>
        private readonly RegistryAttributeDatabaseEditor source;

        /// <summary>
        /// The Destination.
        /// </summary>
        private readonly PackageAttributeDatabaseEditor destination;

        /// <summary>
        /// Initializes a new instance of the <see cref="LineScopeDatabaseEditor"/> class.
        /// </summary>
        /// <param name="destination">Destination.</param>
        /// <param name="source">Source.</param>
        public LineScopeDatabaseEditor(PackageAttributeDatabaseEditor destination, RegistryAttributeDatabaseEditor source)
        {
            // Only the destination is required; a null source stands for an unrouted destination.
            PriroraAssert.Assert(destination != null);
            this.destination = destination;
            this.source = source;
        }

        /// <summary>Gets Source.</summary>
        public RegistryAttributeDatabaseEditor Source
        {
            get { return this.source; }
        }

        /// <summary>Gets Destination.</summary>
        public PackageAttributeDatabaseEditor Destination
        {
            get { return this.destination; }
        }

        /// <summary>
        /// Convert to string format.
        /// </summary>
        /// <returns>String in the format {Destination: {0}; Source: {1}}</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("{Destination: ");
            sb.Append(this.Destination);
            sb.Append("; Source: ");
            // A null Source appends nothing, which gives "Source: }".
            sb.Append(this.Source);
            sb.Append("}");
            return sb.ToString();
        }
    }
}
