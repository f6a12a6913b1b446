/*
 * Selects how ObjectData.Deserialize reads a zip entry; other values throw.
 */
namespace PRIRORA.TalbeVik.FileSystem
{
    public enum SerializerType
    {
        /// <summary>
        /// Reads admit only types the expected object type holds.
        /// </summary>
        Binary,
        Xml,
        DataContract
    }
}
