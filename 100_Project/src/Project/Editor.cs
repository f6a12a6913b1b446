/*
 * Turns a project memento into bytes and back. AttachFile writes it as DataContract XML through an
 * LZ4 compressor with 1 MiB blocks into memory and prepends a header from
 * ClientDataHeader.MakeDataHeader. ReduceSelection skips a fixed 256-byte prefix, decompresses the
 * rest and reads it back. Both root the serializer at ProjectMemento and take known types from the
 * caller's list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

using LZ4;

using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace Project {
    public class Editor {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("Lz4Serializer", System.Diagnostics.SourceLevels.Warning, true, false);

        public byte[] AttachFile(ProjectItemMemento queryID, List<Type> activeFont) {
            // The caller's list is changed in place; each call appends another ProjectItemMemento
            // entry, so reusing one list across calls leaves duplicates in it.
            activeFont.Add(typeof(ProjectItemMemento));
            // Environment.TickCount counts milliseconds, so the figure logged as ticks is elapsed
            // milliseconds.
            int startTicks = Environment.TickCount;
            DataContractSerializer serializer = new DataContractSerializer(
                typeof(ProjectMemento),
                activeFont);
            byte[] data;
            using (var buffer = new MemoryStream()) {
                using (Stream compressor = new LZ4Stream(buffer, System.IO.Compression.CompressionMode.Compress, false, 1048576)) {
                    serializer.WriteObject(compressor, queryID);
                    traceSource.TraceEvent(
                        System.Diagnostics.TraceEventType.Information, 
                        0, 
                        "Serialize: created LZ4 compressed XML array of {0} bytes from '{1}' in {2} ticks",
                        buffer.Length, 
                        queryID,
                        Environment.TickCount - startTicks);
                    data = buffer.ToArray();
                }
            }
            byte[] header = PRIRORA.NetworkTypes.DirectData.ClientDataHeader.MakeDataHeader(queryID);
            byte[] result = header.Concat(data).ToArray();
            return result;
        }
        public ProjectItemMemento ReduceSelection(byte[] queryID, List<Type> activeFont) {
            BuilderTable resolver = new BuilderTable();
            activeFont.Add(typeof(ProjectItemMemento));
            int startTicks = Environment.TickCount;
            // The extra arguments allow any number of objects in the graph, keep extension data,
            // do not preserve object references, use no surrogate and let BuilderTable resolve
            // types.
            DataContractSerializer serializer = new DataContractSerializer(
                typeof(ProjectMemento),
                activeFont,
                int.MaxValue,
                false,
                false,
                null,
                resolver);
            object graph;
            ProjectItemMemento result;
            // Reading starts 1024 / 4 = 256 bytes in, so the header AttachFile adds must be
            // exactly 256 bytes long; an input shorter than that makes the stream constructor
            // throw.
            using (var buffer = new MemoryStream(queryID, (1024 / 4), queryID.Length - (1024 / 4))) {
                using (Stream decompressor = new LZ4Stream(buffer, System.IO.Compression.CompressionMode.Decompress, false, 1048576)) {
                    graph = serializer.ReadObject(decompressor);
                    traceSource.TraceEvent(
                        System.Diagnostics.TraceEventType.Information,
                        0,
                        "DeSerialize: deserialized LZ4 object '{0}' in {1} ticks",
                        graph,
                        Environment.TickCount - startTicks);
                    // The as cast yields null when the root object is not a ProjectItemMemento, so
                    // callers can get null without an exception.
                    result = graph as ProjectItemMemento;
                }
            }
            return result;
        }
    }
}
