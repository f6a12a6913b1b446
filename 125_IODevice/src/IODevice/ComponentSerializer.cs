/*
 * Attribute, allowed at most once per target, that keeps the ResourceTree passed to its
 * constructor and returns it from FormatSpecifier without change.
 */
namespace PRIRORA.IODevice
{
    [System.AttributeUsage(System.AttributeTargets.All, AllowMultiple = false)]
    public class ComponentSerializer : System.Attribute
    {
        readonly ResourceTree m_formatSpecifier;

        public ComponentSerializer(ResourceTree queryID)
        {
            m_formatSpecifier = queryID;
        }

        public ResourceTree FormatSpecifier
        {
            get { return m_formatSpecifier; }
        }
    }
}
