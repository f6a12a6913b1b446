using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.TalbeVik.FileSystem
{
    /// <summary>
    /// Details how to serialize an object to a zip ArchiveEntry.
    /// </summary>
    public class SerializedObjectZipHelper
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("SerializedObjectZipHelper");

        private readonly Dictionary<string, ObjectData> _store = new Dictionary<string, ObjectData>();

        /// <summary>
        /// Stores an object along with its archive type info for serileazation to a zip ArchiveEntry.
        /// </summary>
        /// <param name="data"></param>
        public void AddObjectData(ObjectData data)
        {
            _store.Add(data.ObjectId, data);
        }

        /// <summary>
        /// Takes all the desrializeable objects contained in a zipfile and deserializes them.
        /// </summary>
        /// <param name="zipPath"></param>
        public Dictionary<string, ObjectData> GetObjectsFromZip(string zipPath)
        {
            SaveStore();

            var streams = new List<ZipEntryStreamData>();
            var res = new Dictionary<string, ObjectData>();
            try
            {
                streams = FileSystemFuncs.TryGetZipEntryStreamDatas(zipPath, _store.Values.Select(od => od.ZipEntry)).ToList();

                foreach (var data in streams)
                {
                    if (data.ZipEntryStream != null)
                    {
                        ObjectData od = GetMetaDate(data.ZipEntryPathName);
                        if (od != null && od.Deserialize(data.ZipEntryStream) && od.TheObject.GetType() == od.ObjectType)
                        {
                            res.Add(od.ObjectId, od);
                        }
                    }
                }
            }
            finally
            {
                foreach (var stream in streams.Where(str => str.ZipEntryStream != null))
                {
                    stream.ZipEntryStream.Dispose();
                }
            }
            return res;
        }

        private void SaveStore()
        {
            foreach (var data in _store.Values)
            {
                data.TheObject = null;
            }

        }

        ObjectData GetMetaDate(string name)
        {
            return _store.Values.FirstOrDefault(t => t.ZipEntry == name);
        }

        /// <summary>
        /// Details how to serialize an object to a zip ArchiveEntry.
        /// </summary>
        public class ObjectData
        {
            /// <summary>
            /// The name that uniqly identifies this object in the store 
            /// </summary>
            public string ObjectId { get; set; }

            /// <summary>
            /// To be serialized/deserialized
            /// </summary>
            public Object TheObject { get; set; }

            public SerializerType Serializer { get; set; }

            /// <summary>
            /// Used in BinSerialization only, providing support for backward compatibility, otherwise leave at null
            /// </summary>
            public SerializationBinder BinSerializerBinder { get; set; }

            /// <summary>
            /// The name withing the zip of the obj serialied dataRead from it
            /// </summary>
            public string ZipEntry { get; set; }

            /// <summary>
            /// type underlying the zipentry
            /// </summary>
            public Type ObjectType { get; set; }


            /// <summary>
            /// Deserializes stream into an Object set to this.TheObject
            /// </summary>
            /// <param name="s"></param>
            public bool Deserialize(Stream s)
            {
                if (Serializer == SerializerType.Binary)
                {
                    var bf = new BinaryFormatter
                    {
                        Binder = new ObjectTypeBinder(ObjectType, BinSerializerBinder)
                    };
                    TheObject = bf.Deserialize(s);
                }
                else if (Serializer == SerializerType.Xml)
                {
                    var xml = new XmlSerializer(ObjectType);
                    TheObject = xml.Deserialize(s);
                }
                else if (Serializer == SerializerType.DataContract)
                {
                    var ser = new DataContractSerializer(ObjectType, new List<Type> { ObjectType });
                    TheObject = ser.ReadObject(s);
                }
                else
                {
                    throw new InvalidOperationException("No Serializer available for type " + Serializer);
                }
                if (TheObject.GetType() != ObjectType)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Deserialize: bad object type {0} for {1}", TheObject.GetType(), ObjectType);
                    TheObject = null;
                }
                return TheObject != null;
            }
        }

        /// <summary>
        /// Admits only the types an object of the given type holds: it, and the types of its serialized fields, their
        /// elements and type arguments. Any other type in the entry is refused before it is built.
        /// </summary>
        private class ObjectTypeBinder : SerializationBinder
        {
            private readonly HashSet<Type> _types = new HashSet<Type>();
            private readonly SerializationBinder _binder;

            public ObjectTypeBinder(Type objectType, SerializationBinder binder)
            {
                _binder = binder;
                AddHeldTypes(objectType);
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = (_binder == null ? null : _binder.BindToType(assemblyName, typeName)) ?? Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !_types.Contains(type))
                {
                    throw new SerializationException("Deserialize: type " + typeName + ", " + assemblyName + " is not held by the object type");
                }
                return type;
            }

            private void AddHeldTypes(Type type)
            {
                if (!_types.Add(type))
                {
                    return;
                }
                if (type.IsArray)
                {
                    AddHeldTypes(type.GetElementType());
                }
                foreach (var argument in type.GetGenericArguments())
                {
                    AddHeldTypes(argument);
                }
                for (var declaring = type; declaring != null; declaring = declaring.BaseType)
                {
                    foreach (var field in declaring.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!field.IsNotSerialized)
                        {
                            AddHeldTypes(field.FieldType);
                        }
                    }
                }
            }
        }
    }


}
