namespace TempestSerialProtocol
{
    /// <summary>
    /// Extract a uint32 value from the loaded message.
    /// </summary>
    public sealed class ControlDictionaryServerLayout : ContextOptionsServerLayout
    {
        public ControlDictionaryServerLayout()
        {
        }

        public uint EnablePane(FormSettingsServerLayout nextPropStore)
        {
            // Reads a uint32 straight from the payload with no conversion.
            return nextPropStore.TestClient();
        }
    }
}
