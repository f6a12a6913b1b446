/*
 * Mutable value type pairing a primary and a secondary integer index; copies are independent, and
 * a default instance holds zero for both.
 */
namespace PRIRORA.IODevice
{
    public struct TemplateContextRegistryTree
    {
        private int primaryIndex;

        private int secondaryIndex;

        public int PrimaryIndex
        {
            get { return primaryIndex; }
            set { primaryIndex = value; }
        }

        public int SecondaryIndex
        {
            get { return secondaryIndex; }
            set { secondaryIndex = value; }
        }
    }
}
