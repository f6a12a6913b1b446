namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Hook invoked after an object is deserialized from XML.
    /// </summary>
    public interface ActivatorFactory
    {
        /// <summary>
        ///     Called on Xml deserialization.
        /// </summary>
        /// <param name="serializer">The XmlSerializer.</param>
        void OnXmlDeserialization(object serializer);
    }
}
