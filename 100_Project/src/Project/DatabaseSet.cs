/*
 * Turns a ProjectItemMemento into bytes and back. RebuildNode writes a header followed by
 * DataContract XML compressed with LZ4. DetachMenu skips the first 256 bytes and decompresses the
 * rest, so it expects the header to take exactly that much space.
 */
using LZ4;

#region Using directives

using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PRIRORA.Severity;

#endregion

namespace Project
{
    public class DatabaseSet {
        #region Trace source

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("Lz4Serializer",
            System.Diagnostics.SourceLevels.Warning);

        #endregion

        /// <summary>
        /// Create XML serialized object with prepended header, compressed through LZ4, described by <paramref name="knownTypes"/> 
        /// </summary>
        /// <param name="memento"></param>
        /// <param name="knownTypes"></param>
        /// <returns></returns>
        public byte[] RebuildNode(ProjectItemMemento memento, List<Type> knownTypes) {
            // The type is added to the caller's list, so reusing one list adds it again on every
            // call.
            knownTypes.Add(typeof(ProjectItemMemento));
            var start = Environment.TickCount;

            var serializer = new DataContractSerializer(typeof(ProjectMemento), knownTypes);
            using (var buffer = new MemoryStream())
            using (Stream payload = new LZ4Stream(buffer, CompressionMode.Compress, false, 1048576))
            {
                serializer.WriteObject(payload, memento);
                // Flush pushes pending LZ4 output into buffer so that the traced length and
                // ToArray include it.
                payload.Flush();

                traceSource.TraceEvent(TraceEventType.Verbose, 0,
                    "Serialize: created LZ4 compressed XML array of {0} bytes from '{1}' in {2} ticks",
                    buffer.Length, memento, Environment.TickCount - start);

                var outData = (byte[])buffer.ToArray();
                var header = ClientDataHeader.MakeDataHeader(memento);

                // The header comes first, and DetachMenu depends on that order when it skips the
                // leading bytes.
                return header.Concat(outData).ToArray();
            }
        }

        public ProjectItemMemento DetachMenu(byte[] data, List<Type> knownTypes) {
            var resolver = new XmlFileContext();
            knownTypes.Add(typeof(ProjectItemMemento));
            var start = Environment.TickCount;

            // The resolver and the int.MaxValue item limit are used only on the read side.
            var serializer = new DataContractSerializer(typeof(ProjectMemento), 
                    knownTypes, int.MaxValue, false, false, null, resolver);

            // For data shorter than 256 bytes the count is negative, and the MemoryStream
            // constructor throws.
            using (var buffer = new MemoryStream(data, 256, data.Length - 256))
            using (Stream payload = new LZ4Stream(buffer, CompressionMode.Decompress, false, 1048576))
            {
                var result = serializer.ReadObject(payload);

                traceSource.TraceEvent(TraceEventType.Verbose, 0,
                    "DeSerialize: deserialized LZ4 object '{0}' in {1} ticks", result, Environment.TickCount - start);

                // Returns null when the root object is not a ProjectItemMemento.
                var descriptor = result as ProjectItemMemento;
                return descriptor;
            }
        }
    }
}
