using System.Text.RegularExpressions;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Provides the display names for effects rack types that should be presented to the user.
    /// </summary>
    public static class EffectsRackTypeNames
    {
        /// <summary>
        /// Word breaks in a type name: before a capital or digit that follows a lower case letter, before the
        /// last capital of an upper case run that starts a word, and before a letter that follows a digit.
        /// </summary>
        private static readonly Regex s_wordBreaks = new Regex( "(?<=[a-z])(?=[A-Z0-9])|(?<=[A-Z])(?=[A-Z][a-z])|(?<=[0-9])(?=[A-Za-z])" );

        /// <summary>
        /// Returns the full display name for the specified effects rack type: its name split into words
        /// (GraphicEQ: Graphic EQ, Multi4TapDelay: Multi 4 Tap Delay).
        /// </summary>
        public static string FullDisplayName( this EffectsRackType rackType )
        {
            return s_wordBreaks.Replace( rackType.ToString(), " " );
        }

        /// <summary>
        /// Returns the name an effects rack type shows under in the effects context menu (109's EffectsView): the
        /// menu lists the types under their categories, so an item shows the type's full display name.
        /// </summary>
        public static string MenuContextDisplayName( this EffectsRackType rackType )
        {
            return rackType.FullDisplayName();
        }
    }
}
