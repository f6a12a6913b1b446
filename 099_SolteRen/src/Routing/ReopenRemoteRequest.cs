/*
 * Request carrying a browsed device name and a managed-domain flag. Both are held in readonly
 * fields set only by the constructor.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace SolteRen.Routing
{
    public class ReopenRemoteRequest : RequestWithCallback<ReopenRemoteRequest>
    {
        private readonly string m_browsedName;
        private readonly bool m_isInManagedDomain;

        public ReopenRemoteRequest(string browsedName, [MarshalAs(UnmanagedType.U1)] bool isInManagedDomain)
        {
            m_browsedName = browsedName;
            m_isInManagedDomain = isInManagedDomain;
        }

        public string BrowsedName
        {
            get { return m_browsedName; }
        }

        public bool IsInManagedDomain
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_isInManagedDomain; }
        }

        public override string ToString()
        {
            var sb = new StringBuilder(base.ToString());
            string browsedName = m_browsedName;
            // Appends the browsed name in brackets after the base text. A null name gives "[]",
            // because StringBuilder.Append of a null string adds nothing.
            sb.Append("[").Append(browsedName).Append("]");
            return sb.ToString();
        }
    }
}
