using System;
using PRIRORA.NetworkTypes;
namespace PRIRORA.FrontPanel.AssignerFunctions.ScreenPageMenu
{
    /// <summary>
    /// The base class for <see cref="ScreenPageMenuCrossReference{PRIRORA.NetworkTypes.AssignerControls.ScreenPageMenuEnum}"/>.
    /// Used to provide an anonymous base class
    /// from which a generic class can inherit. This is needed so that ScreenPageMenuCrossRef
    /// can be used in collections without using a specfic generic Enum type.
    /// </summary>
    abstract class ScreenPageMenuCrossReferenceBase
    {
        /// <summary>
        /// Represents the <see cref="PRIRORANetworkTypes.AssignerControls.ScreenPageMenuEnum"/> as a <see langword="string"/>
        /// </summary>
        public abstract string ScreenPageMenuEnumString { get; }

        /// <summary>
        /// Provides a full <see langword="string"/> of the values name and the menu that is it is part of.
        /// </summary>
        public abstract string ScreenPageMenuEnumFullName { get; }
        
        /// <summary>
        /// Represents the Enums value.
        /// </summary>
        public abstract ValueEventArgs EnumValueEventArgs { get; }

    }
}
