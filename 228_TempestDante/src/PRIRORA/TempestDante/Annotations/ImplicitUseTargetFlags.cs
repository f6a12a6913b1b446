using System;
namespace PRIRORA.TempestDante.Annotations
{
    /// <summary>
    /// Specify what is considered to be used implicitly when marked
    /// with <see cref="MeansImplicitUseAttribute"/> or <see cref="UsedImplicitlyAttribute"/>.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default equals Itself, so the two cannot be told apart.
        /// </summary>
        Default = 1,
        Itself = 1,
        Members = 2,
        /// <summary>
        /// Value 3, covering the symbol and its members.
        /// </summary>
        WithMembers = Itself | Members
    }
}
