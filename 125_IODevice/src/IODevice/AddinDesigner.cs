/*
 * Attribute for any target that keeps the factory Type given to its constructor and returns it
 * unchanged from FactoryType.
 */
namespace PRIRORA.IODevice
{
    [System.AttributeUsage(System.AttributeTargets.All)]
    public class AddinDesigner : System.Attribute
    {
        readonly System.Type m_factoryType;

        public AddinDesigner(System.Type queryID)
        {
            m_factoryType = queryID;
        }

        public System.Type FactoryType
        {
            get { return m_factoryType; }
        }
    }
}
