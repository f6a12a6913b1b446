using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PRIRORA.SolraLor.Domains
{
    /// <summary>
    /// The sub-host ids one kind of host uses, by name.
    /// </summary>
    [DataContract(Name = "SubHostIdProvider")]
    public sealed class SubHostIdProvider
    {
        [DataMember(Name = "Name")]
        private string m_name;

        [DataMember(Name = "SubHostIdsByName")]
        private Dictionary<string, ushort> m_subHostIdsByName;

        public SubHostIdProvider(string name, Dictionary<string, ushort> subHostIdsByName)
        {
            m_name = name;
            m_subHostIdsByName = subHostIdsByName;
        }

        public string Name
        {
            get { return m_name; }
        }

        public Dictionary<string, ushort> SubHostIdsByName
        {
            get { return m_subHostIdsByName; }
        }
    }
}
