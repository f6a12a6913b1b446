using System.Text;

namespace RecallableRouting
{
    /// <summary>
    /// Description of the Source.
    /// </summary>
    internal class RegistryAttributeDatabaseEditor : ActionAttributeDatabaseEditor
    {
        /// <summary>
        /// Source Type.
        /// </summary>
        private readonly string type;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryAttributeDatabaseEditor"/> class.
        /// </summary>
        /// <param name="id">Source Id in HEX.</param>
        /// <param name="name">Source Name.</param>
        /// <param name="type">Source Type Properties.</param>
        public RegistryAttributeDatabaseEditor(string id, string name, string type)
            : base(id, name)
        {
            // The type is kept as raw CSV text, and it may be empty when the row had no source.
            this.type = type;
        }

        /// <summary>
        /// Gets Type.
        /// </summary>
        public string Type
        {
            get { return this.type; }
        }

        /// <summary>
        /// Convert this object to a string that can be placed in the CSV file.
        /// </summary>
        /// <returns>
        /// A formatted string containing the id, name and type for a source.
        /// </returns>
        public override string ToString()
        {
            // Produces "id,name,type". A comma inside any field is not escaped, so this text
            // cannot be split back reliably.
            var sb = new StringBuilder();
            sb.Append(base.ToString());
            sb.Append(',');
            sb.Append(this.Type);
            return sb.ToString();
        }
    }
}
