namespace TempestSerialProtocol
{
    /// <summary>
    /// Extracts a property value from a received message.
    /// </summary>
    public interface ContextOptionsServerLayout
    {
        /// <summary>
        /// Extract the loaded property value.
        /// </summary>
        /// <param name="nextPropStore">RxMessage that has been loaded with a payload.</param>
        /// <returns>The value inside the RxMessage.</returns>
        uint EnablePane(FormSettingsServerLayout nextPropStore);
    }
}
