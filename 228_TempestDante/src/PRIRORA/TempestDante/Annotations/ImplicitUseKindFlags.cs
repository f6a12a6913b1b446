using System;

namespace PRIRORA.TempestDante.Annotations
{
    /// <summary>
    /// Should be used on attributes and causes ReSharper
    /// to not mark symbols marked with such attributes as unused
    /// (as well as by other usage inspections)
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default.
        /// </summary>
        Default = 7,
        /// <summary>
        /// Bit values: Default = 7 is Access | Assign | InstantiatedWithFixedConstructorSignature.
        /// </summary>
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>
        /// This bit is not part of Default.
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8
    }
}
