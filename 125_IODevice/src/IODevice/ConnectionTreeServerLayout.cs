/*
 * Mutable pair of a host reference and a node name with plain get/set properties; neither value is
 * validated, so both may be null. FileTokenServerLayout.LoadPage hands it to EnablePane.
 */
namespace PRIRORA.IODevice
{
    // A simple datatype representing a device tree node.
    public class ConnectionTreeServerLayout
    {
        private ReferenceSerializerServerLayout m_host;

        private string m_name;

        public ReferenceSerializerServerLayout Host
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
    }
}
