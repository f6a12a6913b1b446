namespace RecallableRouting
{
    /// <summary>
    /// Description of the Destination.
    /// </summary>
    internal class PackageAttributeDatabaseEditor : ActionAttributeDatabaseEditor
    {
        /// <summary>
        /// Destination Index.
        /// </summary>
        private readonly string index;

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageAttributeDatabaseEditor"/> class.
        /// </summary>
        /// <param name="id">Destination Id in HEX.</param>
        /// <param name="index">Destination Index.</param>
        /// <param name="destinationName">Destination Name.</param>
        public PackageAttributeDatabaseEditor(string id, string index, string destinationName)
            : base(id, destinationName)
        {
            // The index is kept as the text found in the CSV and is never parsed here.
            this.index = index;
        }

        /// <summary>
        /// Gets Destination Index.
        /// </summary>
        public string Index
        {
            get { return this.index; }
        }
    }
}
