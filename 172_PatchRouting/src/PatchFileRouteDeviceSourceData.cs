namespace PatchRouting
{
    /// <summary> Describes a Patch File Route Source. </summary>
    internal class PatchFileRouteDeviceSourceData : PatchFileDeviceData
    {
        /// <summary> Row data format including the source type. </summary>
        private readonly string type;

        /// <summary>
        /// Initializes a new instance of the <see cref="PatchFileRouteDeviceSourceData" /> class.
        /// </summary>
        /// <param name="ioId"> Patch Data [Input A Route] column. </param>
        /// <param name="name"> Patch Data [Input A Device] column. </param>
        /// <param name="type"> The source Device type. </param>
        public PatchFileRouteDeviceSourceData(string ioId, string name, string type)
            : base(ioId, name)
        {
            // The type is stored as raw text, and an empty string is possible when the route had
            // no source.
            this.type = type;
        }

        /// <summary> Gets the source Device type. </summary>
        public string Type
        {
            get { return type; }
        }

        /// <summary> Gets a human readable version of this object. </summary>
        /// <returns> A comma-separated string of this objects contents. </returns>
        public override string ToString()
        {
            // The output looks like "id,name,type", for example "7,Mic,Analog". Commas inside
            // values are not escaped.
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append(base.ToString());
            builder.Append(",");
            builder.Append(Type);
            return builder.ToString();
        }
    }
}
