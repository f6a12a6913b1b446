using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerFunctions.ScreenPageMenu
{
    /// <summary>
    /// Creates a <see cref="ScreenPageMenuControlBase"/> cross reference between the 
    /// <see cref="Enum"/> value and its <see langword="string"/> representation.
    /// </summary>
    /// <typeparam name="TEnum">The enum type this <see cref="ScreenPageMenuCrossReference{TEnum}"/> is associated with.</typeparam>
    class ScreenPageMenuCrossReference<TEnum> : ScreenPageMenuCrossReferenceBase where TEnum : struct, System.Enum
    {
        /// <summary>
        /// Constructor for the <see cref="ScreenPageMenuCrossReference{TEnum}"/> class.
        /// </summary>
        public ScreenPageMenuCrossReference(TEnum menuToSelect)
        {
            // GetType on a boxed struct returns its runtime type, which is TEnum itself, so the
            // name matches typeof(TEnum).Name; the constraint is only struct, so a non-enum value
            // type is also accepted.
            Type enumType = menuToSelect.GetType();
            ScreenPageMenuEnumString = enumType.Name;
            // For a TEnum named Menu with value Audio this gives "Menu.Audio"; an undefined
            // numeric value prints as digits, e.g. "Menu.7".
            ScreenPageMenuEnumFullName = enumType.Name + "." + menuToSelect.ToString();
            EnumValueEventArgs = EnumValueEventArgs<TEnum>.GetEnumValueEventArgs(menuToSelect);
        }

        /// <inheritdoc/>
        public override string ScreenPageMenuEnumString { get; }

        /// <inheritdoc/>
        public override ValueEventArgs EnumValueEventArgs { get; }

        /// <inheritdoc/>
        public override string ScreenPageMenuEnumFullName { get; }
    }
}
