/*
 * Copies one VLAN configuration out of a switch VLAN status body into managed fields. The config
 * at the given index supplies an id, a name and one port mask for each VLAN slot up to maxVlans.
 * Instances therefore stay usable after the message is gone. Equality compares the id, the name
 * and every mask in slot order.
 */
using System;

namespace SolteRen.ConMon
{

    /// <summary>
    /// VLAN configuration in ConMon SwitchVlanStatus message.
    /// </summary>
    public class SwitchVlanConfig : IEquatable<SwitchVlanConfig>
    {
        SwitchVlanId m_id;
        string m_name;
        ushort[] m_vlanPortMasks;

        internal unsafe SwitchVlanConfig(int index, conmon_message_body_t* messageBody, ushort maxVlans)
        {
            conmon_fenrovo_switch_vlan_config* config = Module1.conmon_fenrovo_switch_vlan_status_config_at_index(messageBody, (ushort)index);

            m_id = (SwitchVlanId)Module1.conmon_fenrovo_switch_vlan_config_get_id(config, messageBody);
            // The native name is copied into a managed string here, so it does not depend on the
            // message buffer.
            m_name = new string(Module1.conmon_fenrovo_switch_vlan_config_get_name(config, messageBody));

            int j, n;
            ushort vlanPortMask;
            var count = maxVlans;
            m_vlanPortMasks = new ushort[count];
            // Reads masks for slots 0 to maxVlans-1; with maxVlans 0 the array is empty.
            for (j = 0, n = maxVlans; j < n; ++j)
            {
                vlanPortMask = (ushort)Module1.conmon_fenrovo_switch_vlan_config_get_vlan_port_mask(config, (ushort)j, messageBody);
                m_vlanPortMasks[j] = vlanPortMask;
            }

            GC.KeepAlive(this);
        }

        public SwitchVlanId Id
        {
            get { return m_id; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public ushort[] VlanPortMasks
        {
            // Returns a copy so callers cannot change the stored masks.
            get { return (ushort[])m_vlanPortMasks.Clone(); }
        }

        public override string ToString()
        {
            // Masks are listed in slot order, e.g. "name [Id] [ports: 3, 12]".
            return string.Format("{0} [{1}] [ports: {2}]", m_name, m_id, string.Join(", ", m_vlanPortMasks));
        }

        public virtual bool Equals(SwitchVlanConfig other)
        {
            if (object.ReferenceEquals(other, null))
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            if (!(m_id.Equals(other.m_id) && m_name.Equals(other.m_name)))
            {
                return false;
            }

            ushort[] otherVlanPortMasks = other.m_vlanPortMasks;
            ushort[] vlanPortMasks = m_vlanPortMasks;
            int length = vlanPortMasks.Length;
            // Arrays of different lengths are unequal before any element is compared.
            if (!(length == otherVlanPortMasks.Length))
            {
                return false;
            }

            for (int i = 0; i < length; ++i)
            {
                if (!(vlanPortMasks[i] == otherVlanPortMasks[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(obj, null))
            {
                return false;
            }

            // A non-null object of another type becomes null through as, so this returns false.
            return Equals(obj as SwitchVlanConfig);
        }
    }
}
