namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Receives a notification after being read from XML.
    /// </summary>
    public interface IXmlDeserializationAware
    {
        /// <summary>
        /// Called once the instance has been deserialized.
        /// </summary>
        /// <param name="serializer">the serializer used.</param>
        void OnXmlDeserialization(object serializer);
    }
}
