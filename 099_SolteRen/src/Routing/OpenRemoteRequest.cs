/*
 * Holds a browsed name and a managed-domain flag as read-only request parameters, set once in the
 * constructor, and appends the name in brackets to the base class's string form.
 */
using System.Text;

namespace SolteRen.Routing
{
    public class OpenRemoteRequest : RequestWithCallback<OpenRemoteRequest>
    {
        // Request parameters
        private readonly string m_browsedName;
        private readonly bool m_isInManagedDomain;

        public OpenRemoteRequest(string browsedName, bool isInManagedDomain)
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
            get { return m_isInManagedDomain; }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder(base.ToString());
            var browsedName = m_browsedName;
            // For example, base text "R" and name "srv" give "R[srv]"; a null name appends
            // nothing, giving "R[]".
            builder.Append("[").Append(browsedName).Append("]");
            return builder.ToString();
        }
    }
}
