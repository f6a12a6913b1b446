namespace PRIRORA.IODevice
{
    /// <summary>
    /// Associates a factory and a set of custom attributes with an enumeration field.
    /// </summary>
    internal sealed class ActivatorTokenRegistryTree
    {
        private ComponentTokenRegistryTree factory;
        /// <summary>
        /// Handed to factories only as a clone, so the stored array is not altered through them.
        /// </summary>
        private object[] behaviours;

        /// <summary>
        /// Shared instance carrying neither a factory nor behaviours.
        /// </summary>
        public static readonly ActivatorTokenRegistryTree urlList = new ActivatorTokenRegistryTree();

        /// <summary>
        /// Gets and sets the factory used to create an instance that uses this resource set.
        /// </summary>
        public ComponentTokenRegistryTree Factory
        {
            get
            {
                return factory;
            }

            set
            {
                factory = value;
            }
        }

        /// <summary>
        /// Gets and sets the custom attributes that are passed to the factory when an instance is created.
        /// </summary>
        public object[] Behaviours
        {
            get
            {
                return behaviours;
            }
        
            set
            {
                behaviours = value;
            }
        }
    }
    
}
