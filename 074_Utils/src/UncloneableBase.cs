namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///   Abstract class that cannot be cloned.
    /// </summary>
    internal abstract class UncloneableBase : QueueAttribute
    {
        /// <summary>
        /// Initializes a new instance of the UncloneableBase class.
        /// </summary>
        protected UncloneableBase()
        {
        }

        /// <summary>
        /// Cloning not supported.
        /// </summary>
        /// <returns>Nothing</returns>
        public object DeepClone()
        {
            // Always throws, so DeepCloneAll fails on any element of this type once it is
            // enumerated.
            throw new System.NotSupportedException();
        }
    }
}
