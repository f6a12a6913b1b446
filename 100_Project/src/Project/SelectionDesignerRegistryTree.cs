/*
 * Converts ProjectItemMemento objects to LZ4-compressed DataContract XML bytes and back. The
 * constructor fixes the known-type list that both directions use. Serialize writes through a
 * compressing LZ4Stream into a MemoryStream. Deserialize reads through a decompressing one, with a
 * ClientTokenRegistryTree as the data contract resolver. Each call traces its elapsed
 * Environment.TickCount difference at Verbose level.
 */
namespace Project
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using System.Runtime.Serialization;
    using Utils;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    /// <summary>Interfaces a LZ4 serializer to NetworkTypes serializer.</summary>
    public class SelectionDesignerRegistryTree : IMementoSerializer
    {
        /// <summary>
        /// These are the known types handed to every DataContractSerializer created here; this is
        /// the caller's own list, not a copy.
        /// </summary>
        readonly List<Type> parentVersion;

        public SelectionDesignerRegistryTree(List<Type> urlList)
        {
            this.parentVersion = urlList;
            // This adds to the caller's list itself, so passing the same list to two instances
            // adds ProjectItemMemento twice.
            this.parentVersion.Add(typeof(ProjectItemMemento));
        }

        /// <summary>
        /// The trace source is shared by all instances; the Verbose messages below are filtered out
        /// at the Warning level set here.
        /// </summary>
        static readonly SeverityTraceSource cancelInitialized = new
        SeverityTraceSource(
        "Lz4Serializer", SourceLevels.Warning, true, false);

        // IMementoSerializer
        public byte[] Serialize(ProjectItemMemento theMemento)
        {
            int tick = Environment.TickCount;
            DataContractSerializer dataContractSerializer =
            new DataContractSerializer(typeof(ProjectMemento), this.parentVersion);
            byte[] result;
            using (MemoryStream ms = new MemoryStream())
            {
                using (Stream compressedStream =
                new LZ4.LZ4Stream(ms, CompressionMode.Compress, false, 1048576))
                {
                    dataContractSerializer.WriteObject(compressedStream, theMemento);
                    cancelInitialized.TraceEvent(
                    TraceEventType.Verbose, 0,
                    $"Serialize: created LZ4 compressed XML array of " +
                    $"{ms.Length} bytes from '{theMemento}' in " +
                    $"{Environment.TickCount - tick} ticks");
                }
                // This is read after the LZ4 stream is disposed, so its last buffered data has
                // been written into ms; MemoryStream.ToArray still works on a closed stream.
                result = ms.ToArray();
            }
            return result;
        }
        public ProjectItemMemento Deserialize(byte[] data)
        {
            var result = default(ProjectItemMemento);
            ClientTokenRegistryTree serializationBinder = new ClientTokenRegistryTree();
            int tick = Environment.TickCount;
            DataContractSerializer dataContractSerializer =
            new DataContractSerializer(typeof(ProjectMemento), this.parentVersion, int.MaxValue, false, false, null, serializationBinder);
            using (MemoryStream ms = new MemoryStream(data))
            {
                using (Stream compressedStream =
                new LZ4.LZ4Stream(ms, CompressionMode.Decompress, false, 1048576))
                {
                    var o = dataContractSerializer.ReadObject(compressedStream);
                    cancelInitialized.TraceEvent(
                    TraceEventType.Verbose, 0,
                    $"DeSerialize: deserialized LZ4 object '{o}' in " +
                    $"{Environment.TickCount - tick} ticks");
                    // The as cast yields null when the root object is not a ProjectItemMemento, so
                    // that case returns null instead of throwing.
                    result = o as ProjectItemMemento;
                }
            }
            return result;
        }

        MementoSerializationScheme IMementoSerializer.Scheme =>
        MementoSerializationScheme.Lz4Serialization;

        public override string ToString() =>
        $"{((IMementoSerializer)this).Scheme} types: {ProcessEventArgsStubLoader.DetachBookmark(this.parentVersion, false, true, " ")}";
    }
}
