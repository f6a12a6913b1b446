using System;

namespace PRIRORA.DanteStageBox.Annotations
{
    /// <summary>
    /// Specify what is considered to be used implicitly when marking
    /// some symbol with <see cref="ImplicitUseAttribute"/> or <see cref="UsedImplicitlyAttribute"/>.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>Only entity marked with attribute considered used.</summary>
        Default = Itself,
        /// <summary>Indicates implicit usage of all members of the struct, class or interface.</summary>
        Members = 2,
        /// <summary>Indicates implicit usage of itself and members of class, struct, interface or enum.</summary>
        Itself = 1,

        /// <summary>Indicates implicit usage of an interface or class with members.</summary>
        /// <remarks>Equivalent to Members | Itself</remarks>
        WithMembers = Itself | Members
    }
}
