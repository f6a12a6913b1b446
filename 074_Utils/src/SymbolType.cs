namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Implementers run their own post-load steps in OnXmlDeserialization.
    /// </summary>
    public interface SymbolType
    {
        /// <summary>
        /// Called by serializer when the object has been deserialized.
        /// </summary>
        void OnXmlDeserialization(object serializer);
    }
}
