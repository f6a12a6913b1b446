namespace PatchRouting
{
    /// <summary>
    /// Describes the data for a Device in a Patch File.
    /// </summary>
    internal abstract class PatchFileDeviceData
    {
        /// <summary> The Device Id column of the Patch File. </summary>
        private readonly string id;
        
        /// <summary> The Device Name column of the Patch File. </summary>
        private readonly string name;

        /// <summary> Initializes a new instance of the <see cref="PatchFileDeviceData" /> class. </summary>
        /// <param name="ioId"> The Patch File Io Id column. </param>
        /// <param name="name"> The Patch File Io Name column</param>
        protected PatchFileDeviceData(string ioId, string name)
        {
            // Values are stored as given, and null or empty strings are accepted.
            id = ioId;
            this.name = name;
        }

        /// <summary> Gets the Device Id column of the Patch File. </summary>
        public string Id
        {
            get { return id; }
        }

        /// <summary> Gets the Device Name column of the Patch File. </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Makes a human readable version of this object.
        /// </summary>
        /// <returns>A comma-separated string of this objects contents.</returns>
        public override string ToString()
        {
            // The output looks like "id,name". A null part is appended as nothing.
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append(Id);
            builder.Append(",");
            builder.Append(Name);
            return builder.ToString();
        }
    }
}
