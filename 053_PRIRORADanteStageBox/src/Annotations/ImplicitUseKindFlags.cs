using System;

namespace PRIRORA.DanteStageBox.Annotations
{
    /// <summary>
    /// Specify what is considered to be used implicitly when marking
    /// some symbol with <see cref="ImplicitUseAttribute"/> or <see cref="UsedImplicitlyAttribute"/>.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>Only entity marked with attribute considered used.</summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary>Indicates implicit assignment or call.</summary>
        Access = 1,
        /// <summary>Indicates implicit instantiation.</summary>
        Assign = 2,
        /// <summary>
        /// Indicates implicit instantiation with fixed constructor signature.
        /// That means any unused constructor parameters won't be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>Indicates implicit instantiation with any constructor signature.</summary>
        InstantiatedNoFixedConstructorSignature = 8
    }
}
