using System;

namespace PRIRORA.UtilsLib {
    /// <summary>
    /// Every instance refuses deep copying.
    /// </summary>
    internal abstract class ComponentTableAspectToken : RegistryLayoutAspectToken {
        #region Handler
        /// <summary>Deep copying is not supported for this type.</summary>
        public object DeepClone() => throw new NotSupportedException();

        #endregion
    }
}
