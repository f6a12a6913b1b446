namespace GraphicsAssigner
{
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Assigns selector float switches in an Assigner GUI to controls,
    /// creating a relationship where an initial selected function determines the parameters for the
    /// control's function assignments.
    /// </summary>
    public sealed class XmlFileStreamRegistryTree : DatabaseServiceRegistryTree
    {
        public XmlFileStreamRegistryTree()
        {
        }

        /// <summary>
        /// Gets the root instance of the GRA assigner supporting the singleton pattern.
        /// </summary>
        public static XmlFileStreamRegistryTree QuoteDisk
        {
            get
            {
                return InstanceHolder.Instance;
            }
        }

        /// <summary>
        /// The nested static constructor builds the instance lazily on first access, and the
        /// runtime makes that creation thread safe.
        /// </summary>
        private class InstanceHolder
        {
            internal static readonly XmlFileStreamRegistryTree Instance;

            static InstanceHolder()
            {
                Instance = new XmlFileStreamRegistryTree();
            }
        }
    }
}
