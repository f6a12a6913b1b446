/*
 * Serializes project mementos to and from byte arrays by writing DataContract XML through an LZ4
 * compression stream over a memory buffer. Both directions share the known-types list given to the
 * constructor. Deserialize falls back to a new DataResolver when no resolver was supplied. Each
 * call builds a fresh serializer rooted at ProjectMemento and traces its elapsed time as an
 * Environment.TickCount difference in milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using LZ4;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    public class Lz4Serializer : IMementoSerializer
    {
        static readonly SeverityTraceSource Ts = new SeverityTraceSource("Lz4Serializer", SourceLevels.Warning, true, false);
        readonly List<Type> knownTypes;
        readonly DataContractResolver dataContractResolver;

        public Lz4Serializer(List<Type> knownTypes, DataContractResolver dataContractResolver = null)
        {
            this.knownTypes = knownTypes;
            this.dataContractResolver = dataContractResolver;
            // This adds to the caller's own list object, because the reference is stored, not
            // copied.
            this.knownTypes.Add(typeof(ProjectItemMemento));
        }

        public byte[] Serialize(ProjectItemMemento theMemento)
        {
            int start = Environment.TickCount;

            var dcs = new DataContractSerializer(typeof(ProjectMemento), knownTypes);

            using (var mem = new MemoryStream())
            using (Stream stream = new LZ4Stream(mem, CompressionMode.Compress))
            {
                dcs.WriteObject(stream, theMemento);
            	Ts.TraceEvent(TraceEventType.Information, 0, "Serialize: created LZ4 compressed XML array of {0} bytes from '{1}' in {2} ticks", mem.Length, theMemento, Environment.TickCount - start);
                return mem.ToArray();
            }
        }

        public ProjectItemMemento Deserialize(byte[] data)
        {
            var strings = dataContractResolver ?? new DataResolver();

            int start = Environment.TickCount;
            // Allows an object graph of up to int.MaxValue items, keeps extension data, does not
            // preserve object references and uses no surrogate.
            var dcs = new DataContractSerializer(typeof(ProjectMemento), knownTypes, int.MaxValue, false, false, null, strings);

            using (var mem = new MemoryStream(data))
            using (Stream stream = new LZ4Stream(mem, CompressionMode.Decompress))
            {
                object result = dcs.ReadObject(stream);
                Ts.TraceEvent(TraceEventType.Information, 0, "DeSerialize: deserialized LZ4 object '{0}' in {1} ticks", result, Environment.TickCount - start);
                // Returns null when the root object read is not a ProjectItemMemento.
                return result as ProjectItemMemento;
            }
        }

        MementoSerializationScheme IMementoSerializer.Scheme
        {
            get { return MementoSerializationScheme.DataContractLz4; }
        }

        public override string ToString()
        {
            // The cast is needed because Scheme is implemented explicitly and cannot be reached
            // through this otherwise.
            return string.Format("{0} types: {1}", ((IMementoSerializer)this).Scheme, knownTypes.AsString(false, true));
        }
    }
}
