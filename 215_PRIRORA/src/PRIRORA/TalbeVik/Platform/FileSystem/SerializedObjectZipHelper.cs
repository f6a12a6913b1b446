namespace PRIRORA.TalbeVik.Platform.FileSystem
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Xml.Serialization;
    using PRIRORA.Severity;

    #region Type Declarations

    /// <summary>
    ///     Intended for dynamic objects Serialization/Deserialization within zip files
    /// </summary>
    public class SerializedObjectZipHelper
    {
        #region Static Fields
        private static readonly SeverityTraceSource BaseTrace = new SeverityTraceSource("SerializedObjectZipHelper");
        #endregion

        #region Fields
        private readonly Dictionary<string, ObjectData> objectDatas = new Dictionary<string, ObjectData>();
        #endregion

        #region Constructors
        public SerializedObjectZipHelper()
        {
        }

        #endregion

        #region Public Methods
        public void AddObjectData(ObjectData data)
        {
            objectDatas.Add(data.ObjectId, data);
        }

        public Dictionary<string, ObjectData> GetObjectsFromZip(string zipPath)
        {
            ClearObjects();
            var tmpStreams = new List<ZipEntryStreamData>();
            var result = new Dictionary<string, ObjectData>();
            try
            {
                tmpStreams = FileSystemFuncs.TryGetZipEntryStreamDatas(zipPath, objectDatas.Values.Select(d => d.ZipEntry)).ToList();
                foreach (var objectData in tmpStreams)
                {
                    if (objectData.ZipEntryStream != null)
                    {
                        var streamData = FindObjectData(objectData.ZipEntryPathName);
                        if (streamData != null && streamData.Deserialize(objectData.ZipEntryStream))
                        {
                            if (streamData.TheObject.GetType() == streamData.ObjectType)
                            {
                                result.Add(streamData.ObjectId, streamData);
                            }
                        }
                    }
                }
            }
            finally
            {
                foreach (var zipEntryStreamData in tmpStreams.Where(d => d.ZipEntryStream != null))
                {
                    zipEntryStreamData.ZipEntryStream.Dispose();
                }
            }
            return result;
        }

        private void ClearObjects()
        {
            foreach (var objectData in objectDatas.Values)
            {
                objectData.TheObject = null;
            }
        }

        private ObjectData FindObjectData(string zipPath)
        {
            var result = objectDatas.Values.FirstOrDefault(od => od.ZipEntry == zipPath);
            return result;
        }
        #endregion

        #region Type Declarations

        public class ObjectData
        {
            #region Properties
            public string ObjectId { get; set; }

            public object TheObject { get; set; }

            public SerializerType Serializer { get; set; }

            public SerializationBinder BinSerializerBinder { get; set; }

            public string ZipEntry { get; set; }

            public Type ObjectType { get; set; }
            #endregion

            #region Public Methods
            public bool Deserialize(Stream s)
            {
                if(Serializer == SerializerType.Binary)
                {
                    var bf = new BinaryFormatter
                    {
                        Binder = BinSerializerBinder
                    };
                    TheObject = bf.Deserialize(s);
                }
                else if (Serializer == SerializerType.Xml)
                {
                    var xs = new XmlSerializer(ObjectType);
                    TheObject = xs.Deserialize(s);
                }
                else if (Serializer == SerializerType.DataContract)
                {
                    var customTypes = new List<Type>
                    {
                        ObjectType
                    };
                    var xs = new DataContractSerializer(ObjectType, customTypes);
                    TheObject = xs.ReadObject(s);
                }
                else
                {
                    throw new InvalidOperationException("No Serializer available for type " + Serializer.ToString());
                }

                if (TheObject.GetType() != ObjectType)
                {
                    BaseTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Deserialize: bad object type {0} for {1}", TheObject.GetType(), ObjectType);
                    TheObject = null;
                }

                return TheObject != null;
            }
            #endregion
        }
        #endregion
    }
    #endregion
}
