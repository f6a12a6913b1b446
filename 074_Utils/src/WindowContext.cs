namespace PRIRORA.UtilsLib {
    /// <summary>
    /// The interface for window context.
    /// </summary>
    public interface WindowContext {
        /// <summary>Called when [XML deserialization].</summary>
        /// <param name="serializer">The serializer.</param>
        void OnXmlDeserialization(object serializer);
    }
}
