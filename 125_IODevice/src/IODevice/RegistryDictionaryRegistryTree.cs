/*
 * Mutable context passed to a component builder's Build, carrying a host and a name; both start
 * null and are plain settable properties.
 */
namespace PRIRORA.IODevice
{
    public class RegistryDictionaryRegistryTree
    {
        public RegistryDictionaryRegistryTree()
        {
        }

        public DialogTokenRegistryTree Host
        {
            get
            {
                return m_host;
            }
            set
            {
                m_host = value;
            }
        }

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        private string m_name;

        private DialogTokenRegistryTree m_host;
    }
}
