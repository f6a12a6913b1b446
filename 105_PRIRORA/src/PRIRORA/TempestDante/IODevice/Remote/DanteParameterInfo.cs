/*
 * Serializable description of one device parameter, returned by the query service's parameter
 * operations: name, address, enabled and read-only flags, and how it is displayed. All values are
 * set once in the constructor and exposed only through getters; the serializer fills the private
 * DataMember fields directly, bypassing the constructor.
 */
using PRIRORA.NetworkTypes;
using System.Runtime.Serialization;

namespace PRIRORA.TempestDante.IODevice.Remote
{
    [DataContract]
    public class DanteParameterInfo
    {
        [DataMember]
        private string m_name;
        [DataMember]
        private string m_address;
        [DataMember]
        private bool m_isEnabled;
        [DataMember]
        private bool m_isReadOnly;
        [DataMember]
        private DisplayAs m_displayAs;

        public DanteParameterInfo(string name, string address, bool isEnabled, bool isReadOnly, DisplayAs displayAs)
        {
            m_name = name;
            m_address = address;
            m_isEnabled = isEnabled;
            m_isReadOnly = isReadOnly;
            m_displayAs = displayAs;
        }

        public string Name { get { return m_name; } }
        public string Address { get { return m_address; } }
        public bool IsEnabled { get { return m_isEnabled; } }
        public bool IsReadOnly { get { return m_isReadOnly; } }
        public DisplayAs DisplayAs { get { return m_displayAs; } }
    }
}
