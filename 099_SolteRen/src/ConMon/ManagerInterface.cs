using System;
using System.Runtime.InteropServices;

namespace SolteRen.ConMon
{
    /// <summary>
    /// Dante network manager interface.
    /// </summary>
    public sealed partial class ManagerInterface
    {
        /// <summary>
        /// Value used for invalid indices.
        /// </summary>
        public static int InvalidIndex = -1;

        /// <summary>
        /// Human-readable description of this instance.
        /// </summary>
        private string m_description;

        /// <summary>
        /// Name of this network manager interface.
        /// </summary>
        private string m_name;

        /// <summary>
        /// Index of the network manager interface.
        /// </summary>
        private int m_index;

        /// <summary>
        /// Creates an invalid instance of a Dante network manager interface.
        /// </summary>
        internal unsafe ManagerInterface()
        {
            // An invalid instance has an empty name and the invalid index, so HasValidIndex
            // returns false for it.
            m_name = string.Empty;
            m_index = InvalidIndex;
            // No MAC address is passed, so the description is built from the name and index alone.
            m_description = BuildDescription(m_name, m_index, null);
        }

        /// <summary>
        /// Creates a Dante network manager interface from the specified details.
        /// </summary>
        /// <param name="name">Name of the network manager interface.</param>
        /// <param name="index">Index of the network manager interface.</param>
        /// <param name="macAddress">MAC address of the network manager interface.</param>
        internal unsafe ManagerInterface(string name, int index, byte* macAddress)
        {
            m_name = name;
            m_index = index;
            m_description = BuildDescription(name, index, macAddress);
        }

        /// <summary>
        /// The name, the index in brackets and, when there is one, the MAC address.
        /// </summary>
        private static unsafe string BuildDescription(string name, int index, byte* macAddress)
        {
            var description = new System.Text.StringBuilder();
            description.Append(name).Append(" [").Append(index).Append("]");
            if (macAddress != null)
            {
                for (int i = 0; i < NetworkInterfaceStatus.MacAddressSize; ++i)
                {
                    description.Append(i == 0 ? " " : ":").Append(macAddress[i].ToString("x2"));
                }
            }
            return description.ToString();
        }

        public sealed override string ToString()
        {
            return m_description;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public sealed override bool Equals(object obj)
        {
            // Equality compares descriptions, so two instances with the same name, index and MAC
            // address are equal even if they are different objects.
            return ((obj != null) && (obj.ToString() == ToString()));
        }

        public int Index
        {
            get
            {
                return m_index;
            }
        }

        public string Name
        {
            get
            {
                return m_name;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool HasValidIndex()
        {
            // The index is compared with the static InvalidIndex, so changing that public field at
            // run time changes which instances count as valid.
            return (m_index != InvalidIndex);
        }
    }
}
