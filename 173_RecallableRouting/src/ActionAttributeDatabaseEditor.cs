namespace RecallableRouting
{
    using System.Text;

    /// <summary>
    /// Encapsulate Named event.
    /// </summary>
    internal abstract class ActionAttributeDatabaseEditor
    {
        /// <summary>
        /// Event id.
        /// </summary>
        private readonly string id;

        /// <summary>
        /// Event name.
        /// </summary>
        private readonly string name;

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionAttributeDatabaseEditor"/> class.
        /// </summary>
        /// <param name="id">Event Id.</param>
        /// <param name="name">Event name.</param>
        protected ActionAttributeDatabaseEditor(string id, string name)
        {
            // Null values are accepted here and are passed through by the Id and Name getters.
            this.id = id;
            this.name = name;
        }

        /// <summary>
        /// Gets Id.
        /// </summary>
        public string Id
        {
            get { return this.id; }
        }

        /// <summary>
        /// Gets Name.
        /// </summary>
        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Convert this object to a string suitable for placing in the CSV file.
        /// </summary>
        /// <returns>A string containing the id and name in CSV format.</returns>
        public override string ToString()
        {
            // Produces "id,name" with no quoting; it is used in log messages through LineScope's
            // ToString.
            var sb = new StringBuilder();
            sb.Append(this.Id);
            sb.Append(',');
            sb.Append(this.Name);
            return sb.ToString();
        }
    }
}
