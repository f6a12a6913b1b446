namespace PatchRouting
{
    /// <summary> Manages Instances of Patch File Data Reader Writers. </summary>
    internal static class PatchFileDataReaderWriterFactory
    {
        /// <summary> These are the only supported versions of PatchFiles. </summary>
        private static readonly System.Collections.Generic.Dictionary<System.Version, PatchFileRouteDataReaderWriter> readerWriters;

        /// <summary> Initializes static members of the <see cref="PatchFileDataReaderWriterFactory" /> class. </summary>
        static PatchFileDataReaderWriterFactory()
        {
            readerWriters = new System.Collections.Generic.Dictionary<System.Version, PatchFileRouteDataReaderWriter>();
            // Only one version is registered, so any other file version gets no reader writer.
            readerWriters.Add(PatchFileConstants.CurrentVersion, new PatchFileRouteDataReaderWriter());
        }

        /// <summary> Gets a Patch File Data Reader Writer for the specified version. </summary>
        /// <param name="version"> The Patch File Version. </param>
        /// <returns> A Patch File Data Reader Writer for the specified version. </returns>
        internal static PatchFileRouteDataReaderWriter GetReaderWriter(System.Version version)
        {
            PatchFileRouteDataReaderWriter readerWriter;
            if (PatchFileDataReaderWriterFactory.readerWriters.TryGetValue(version, out readerWriter))
            {
                return readerWriter;
            }

            // Callers must handle null, because it is returned for every version that is not
            // supported.
            return null;
        }
    }
}
