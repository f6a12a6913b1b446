using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Base of classes saved whole to a file; the static methods write an object to, and read it back
    /// from, a file or stream with the XML serializer, the binary formatter or the data contract
    /// serializer. Serializable, so that the binary formatter can save its serializable subclasses.
    /// </summary>
    [Serializable]
    public abstract class FileSerializableObject<T> where T : class
    {
        public static void SerializeViaXmlSerializer(T obj, string filePath, Type[] extraTypes = null)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                SerializeToStreamViaXmlSerializer(obj, stream, extraTypes);
            }
        }

        public static T DeserializeViaXmlSerializer(string filePath, Type[] extraTypes = null)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return DeserializeFromStreamViaXmlSerializer(stream, extraTypes);
            }
        }

        public static void SerializeToStreamViaXmlSerializer(T obj, Stream stream, Type[] extraTypes)
        {
            new XmlSerializer(typeof(T), extraTypes ?? Type.EmptyTypes).Serialize(stream, obj);
        }

        public static T DeserializeFromStreamViaXmlSerializer(Stream stream, Type[] extraTypes)
        {
            return (T)new XmlSerializer(typeof(T), extraTypes ?? Type.EmptyTypes).Deserialize(stream);
        }

        public static void SerializeViaBinaryFormatter(T obj, string filePath)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                new BinaryFormatter().Serialize(stream, obj);
            }
        }

        /// <param name="binder">Maps the stored type names to types; null keeps the default mapping.</param>
        public static T DeserializeViaBinaryFormatter(string filePath, SerializationBinder binder = null)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                if (binder != null)
                {
                    formatter.Binder = binder;
                }
                return (T)formatter.Deserialize(stream);
            }
        }

        public static void SerializeViaDataContractSerializer(T obj, string filePath, params Type[] knownTypes)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                new DataContractSerializer(typeof(T), knownTypes).WriteObject(stream, obj);
            }
        }

        public static T DeserializeViaDataContractSerializer(string filePath, params Type[] knownTypes)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return (T)new DataContractSerializer(typeof(T), knownTypes).ReadObject(stream);
            }
        }
    }
}
