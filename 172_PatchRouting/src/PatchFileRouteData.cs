namespace PatchRouting
{
    /// <summary>
    /// Represents an Patch File Route Data object (row).
    /// </summary>
    /// <remarks>
    /// The Destination Device represents the Channel.
    /// The Source Device represents the Input Leg.
    /// </remarks>
    internal class PatchFileRouteData
    {
        /// <summary>The Source of a Patch File Route</summary>
        private readonly PatchFileRouteDeviceSourceData source;

        /// <summary>The Destination Device in a Patch File Route</summary>
        private readonly PatchFileDeviceRowData destination;

        /// <summary>Initializes a new instance of the <see cref="PatchFileRouteData" /> class.</summary>
        /// <param name="destination">The destination Device</param>
        /// <param name="source">The source Device</param>
        public PatchFileRouteData(PatchFileDeviceRowData destination, PatchFileRouteDeviceSourceData source)
        {
            // A destination is required because the row writer reads Destination fields without
            // checking for null.
            PRIRORA.UtilsLib.PriroraAssert.Assert(destination != null);
            this.destination = destination;
            // A null source is written out as three empty cells.
            this.source = source; // Note : can be null
        }

        /// <summary>Gets the source of the Route</summary>
        public PatchFileRouteDeviceSourceData Source
        {
            get { return source; }
        }

        /// <summary>Gets the Destination Device of the Route</summary>
        public PatchFileDeviceRowData Destination
        {
            get { return destination; }
        }

        /// <summary>
        /// Makes a human readable version of this object.
        /// </summary>
        /// <returns>A string of this objects contents as a destination and source Device.</returns>
        public override string ToString()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            builder.Append("{Destination: ");
            builder.Append(Destination);
            builder.Append("; Source: ");
            // A null Source is appended as an empty string, which gives "Source: }".
            builder.Append(Source);
            builder.Append("}");
            return builder.ToString();
        }
    }
}
