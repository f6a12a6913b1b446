using System;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Base class for editor settings.
    /// </summary>
    internal abstract class EditorSettings : DialogToken
    {
        /// <summary>
        /// Abstract base; only derived types can be created.
        /// </summary>
        protected EditorSettings()
        {
        }

        /// <summary>
        /// Clone or create a deep image with same instance as current.
        /// </summary>
        /// <returns></returns>
        public object DeepClone()
        {
            // Always throws, so any clone through this member fails at run time.
            throw new NotSupportedException();
        }
    }
}
