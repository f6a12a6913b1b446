/*
 * Query argument for routes that carries an address string and, in replies, the routing domains
 * found. Blank is a shared instance with an empty argument and no results.
 */
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.RoutingAssignerArgs
{
    [DataContract]
    public class RoutesQueryValueEventArgs : ValueEventArgs
    {
        static public readonly RoutesQueryValueEventArgs Blank = new RoutesQueryValueEventArgs(string.Empty);

        [DataMember]
        private readonly string m_argument;

        [DataMember]
        private readonly RoutingDomain[] m_routedDomains;

        /// <summary>
        /// Leaves the results null, so Results returns null for a query that carries no answer.
        /// </summary>
        public RoutesQueryValueEventArgs(string argumentAddressString) : base()
        {
            m_argument = argumentAddressString;
        }
        
		public RoutesQueryValueEventArgs(string argumentAddressString,RoutingDomain[] routedDomains) : base()
		{
			m_argument = argumentAddressString;
			m_routedDomains = routedDomains;
		}

        public string Argument
        {
            get { return m_argument; }
        }
        
		/// <summary>
		/// Returns the stored array itself, so a change to its elements is seen by every holder of
		/// this instance.
		/// </summary>
		public RoutingDomain[] Results
        {
            get { return m_routedDomains; }
        }
	}
}
