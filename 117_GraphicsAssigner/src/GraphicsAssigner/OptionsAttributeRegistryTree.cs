namespace GraphicsAssigner
{
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Assigns selector float switches in an Assigner GUI to controls, establishing a
    /// relationship where the initial selected function determines the parameters for the
    /// control's function assignments.
    /// </summary>
    public sealed class OptionsAttributeRegistryTree : DatabaseServiceRegistryTree
    {
        public OptionsAttributeRegistryTree()
        {
        }

        /// <summary>
        /// Gets the root instance supporting the singleton pattern.
        /// </summary>
        public static OptionsAttributeRegistryTree QuoteDisk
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
            internal static readonly OptionsAttributeRegistryTree Instance;

            static InstanceHolder()
            {
                Instance = new OptionsAttributeRegistryTree();
            }
        }
    }
}
