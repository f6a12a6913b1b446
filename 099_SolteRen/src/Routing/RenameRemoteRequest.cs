/*
 * Request carrying a new device name and a managed-domain flag. Both are fixed at construction and
 * only exposed through getters.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace SolteRen.Routing
{
    public class RenameRemoteRequest : RequestWithCallback<RenameRemoteRequest>
    {
        private string m_name;
        private bool m_isInManagedDomain;

        public RenameRemoteRequest(string name, [MarshalAs(UnmanagedType.U1)] bool isInManagedDomain)
        {
            m_name = name;
            m_isInManagedDomain = isInManagedDomain;
        }

        public string Name
        {
            get { return m_name; }
        }

        public bool IsInManagedDomain
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_isInManagedDomain; }
        }

        public override string ToString()
        {
            var sb = new StringBuilder(base.ToString());
            string name = Name;
            // Appends the name in brackets after the base text. A null name gives "[]", since
            // StringBuilder.Append of a null string adds nothing.
            sb.Append("[").Append(name).Append("]");
            return sb.ToString();
        }
    }
}
