namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Provide a hook to update the serializer before an object is serialized.
    /// </summary>
    public interface IXmlDeserializationHook
    {
        /// <summary>
        /// OnXmlDeserialization is called with the serializer; any preparation of
        /// data that needs to be serialized should go here, it saves juggling method calls.
        /// </summary>
        void OnXmlDeserialization(object serializer);
    }
}
