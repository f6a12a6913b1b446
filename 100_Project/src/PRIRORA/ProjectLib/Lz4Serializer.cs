using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using K4os.Compression.LZ4.Streams;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// Serialises project item mementos with a data contract serializer (the item's known types
    /// and optional resolver) into an LZ4 stream, and reports itself as the DataContractLz4 scheme.
    /// </summary>
    public class Lz4Serializer : IMementoSerializer
    {
        private readonly DataContractSerializer serializer;

        public Lz4Serializer(List<Type> knownTypes, DataContractResolver dataContractResolver)
        {
            serializer = new DataContractSerializer(typeof(ProjectItemMemento), new DataContractSerializerSettings
            {
                KnownTypes = knownTypes,
                DataContractResolver = dataContractResolver
            });
        }

        public byte[] Serialize(ProjectItemMemento memento)
        {
            using (var stream = new MemoryStream())
            {
                using (var lz4 = LZ4Stream.Encode(stream, leaveOpen: true))
                {
                    serializer.WriteObject(lz4, memento);
                }
                return stream.ToArray();
            }
        }

        public ProjectItemMemento Deserialize(byte[] data)
        {
            using (var lz4 = LZ4Stream.Decode(new MemoryStream(data)))
            {
                return (ProjectItemMemento)serializer.ReadObject(lz4);
            }
        }

        MementoSerializationScheme IMementoSerializer.Scheme => MementoSerializationScheme.DataContractLz4;
    }
}
