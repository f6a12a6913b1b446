using System;

namespace TempestSerialProtocol
{
    /// <summary>
    /// Extract a value (given as a double in seconds) from the loaded message as milliseconds.
    /// </summary>
    public sealed class QueueDictionaryServerLayout : ContextOptionsServerLayout
    {
        public QueueDictionaryServerLayout()
        {
        }

        public uint EnablePane(FormSettingsServerLayout nextPropStore)
        {
            string s = nextPropStore.RebuildCondition();

            // Convert to uint milliseconds:
            try
            {
                // For example "1.5" gives 1500 ms; parsing uses the invariant culture.
                return (uint)(Convert.ToDouble(s, System.Globalization.CultureInfo.InvariantCulture) * 1000);
            }
            catch (FormatException)
            {
                // Text that is not a number gives 0, the same as a real zero.
                return 0U;
            }
            catch (OverflowException)
            {
                return 0U;
            }
        }
    }
}
