namespace PatchRouting
{
    /// <summary> Describes a Device in a Patch File (Destination or Source). </summary>
    internal class PatchFileDeviceRowData : PatchFileDeviceData
    {
        /// <summary> Patch Data Device Row Index (Channel in Patch Destination). </summary>
        private readonly string index;

        /// <summary> Initializes a new instance of the <see cref="PatchFileDeviceRowData" /> class. </summary>
        /// <param name="ioId"> Patch Data [IO Id] column. </param>
        /// <param name="index"> Patch Data [IO Index] column. </param>
        /// <param name="name"> Patch Data [IO Name] column. </param>
        public PatchFileDeviceRowData(string ioId, string index, string name)
            : base(ioId, name)
        {
            // The index is kept as the raw column text, so nothing here checks that it is numeric.
            this.index = index;
        }

        /// <summary> Gets the device Index (Channel in Patch Destination). </summary>
        public string Index
        {
            get { return index; }
        }
    }
}
