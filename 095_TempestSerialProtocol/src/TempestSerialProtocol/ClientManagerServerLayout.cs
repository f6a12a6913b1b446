/*
 * Abstract extractor whose EnablePane ignores the message and always returns zero.
 */
namespace TempestSerialProtocol
{
    internal abstract class ClientManagerServerLayout : ContextOptionsServerLayout
    {
        public uint EnablePane(FormSettingsServerLayout nextPropStore)
        {
            return 0;
        }
    }
}
