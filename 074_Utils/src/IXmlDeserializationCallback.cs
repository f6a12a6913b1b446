/*
 * Declares one callback that receives the serializer typed as a plain object.
 */
using System.Xml.Serialization;

namespace PRIRORA.UtilsLib
{
    public interface IXmlDeserializationCallback
    {
        void OnXmlDeserialization(object serializer);
    }
}
