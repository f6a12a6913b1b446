using System;
using System.Net.Sockets;
using static SolteRen.Module1;

namespace SolteRen.ConMon
{
    /// <summary>
    /// Contains information relevant to a manager's network interface
    /// </summary>
    public partial class ManagerInterface
    {
        internal unsafe ManagerInterface(string name, int index, byte* macAddress)
        {
            m_name = name;
            m_index = index;
            // The description is built once here and stored, so ToString and Equals always see the
            // value fixed at construction; macAddress is only read during this call.
            m_description = BuildDescription(name, index, macAddress);           
        }
        #region Public Properties
        /// <summary>
        /// Returns a textual description of the interface
        /// </summary>
        /// <remarks>
        /// The structure of the string is implementation defined. It is not
        /// appropriate to attempt to parse this string to extract details of
        /// the interface.  Use the Name and Index properties instead.
        /// </remarks>
        public override string ToString()
        {
            return m_description;
        }

        /// <summary>
        /// Returns whether this instance is considered to be equivalent to <paramref name="obj"/>
        /// </summary>
        /// <remarks>
        /// Instances are considered equal if their textual descriptions are the same.
        /// </remarks>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Equality rests solely on the description string, so any object whose ToString
            // matches compares equal, even one of another type. GetHashCode is not overridden here
            // to match.
            return obj != null &&
                obj.ToString() == ToString();
        }

        /// <summary>
        /// Index uniquely identifying this Manager interface within the network configuration of the system
        /// </summary>
        public int Index
        {
            get
            {
                return m_index;
            }
        }

        /// <summary>
        /// System assigned name of the interface
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
        }
        #endregion

        #region Infrastructure
        #endregion

        #region Data
        private string m_description;
        private string m_name;
        private int m_index;
        #endregion
    }
}
