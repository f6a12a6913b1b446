/*
 * Publishes resource keys that themes use to find the keyboard's named styles. Each key pairs the
 * KeyboardWindow type with a string id. A dictionary entry keyed by an equal type and id resolves
 * to the same resource.
 */
using System.Windows;

namespace PRIRORA.VirtualKeyboard
{
    public static class Theming
    {
        /// <summary>
        /// Style for the standard keyboard background.
        /// </summary>
        public static ResourceKey BackgroundControlStyleKey
            = new ComponentResourceKey(typeof(KeyboardWindow), "BackgroundControlStyle");

        /// <summary>
        /// Background style for the paragraph layout variant.
        /// </summary>
        public static ResourceKey ParagraphBackgroundControlStyleKey
            = new ComponentResourceKey(typeof(KeyboardWindow), "ParagraphBackgroundControlStyle");

        /// <summary>
        /// Background style for the numeric-only layout.
        /// </summary>
        public static ResourceKey NumericOnlyBackgroundControlStyleKey
            = new ComponentResourceKey(typeof(KeyboardWindow), "NumericOnlyBackgroundControlStyle");

        /// <summary>
        /// Keys from here through Right are for the glyph styles drawn on the Backspace, Delete,
        /// Return and arrow keys.
        /// </summary>
        public static ResourceKey BackspaceFigureControlStyleKey
            = new ComponentResourceKey(typeof(KeyboardWindow), "BackspaceFigureControlStyle");

        public static ResourceKey DeleteFigureControlStyleKey
            = new ComponentResourceKey(typeof(KeyboardWindow), "DeleteFigureControlStyle");

        public static ResourceKey ReturnFigureControlStyleKey
            = new ComponentResourceKey(typeof(KeyboardWindow), "ReturnFigureControlStyle");

        public static ResourceKey UpFigureControlStyleKey
            = new ComponentResourceKey(typeof(KeyboardWindow), "UpFigureControlStyle");

        public static ResourceKey DownFigureControlStyleKey
            = new ComponentResourceKey(typeof(KeyboardWindow), "DownFigureControlStyle");

        public static ResourceKey LeftFigureControlStyleKey
            = new ComponentResourceKey(typeof(KeyboardWindow), "LeftFigureControlStyle");

        public static ResourceKey RightFigureControlStyleKey
            = new ComponentResourceKey(typeof(KeyboardWindow), "RightFigureControlStyle");

        /// <summary>
        /// Style for the keyboard's title area.
        /// </summary>
        public static ResourceKey KeyboardTitleControlStyleKey
            = new ComponentResourceKey(typeof(KeyboardWindow), "KeyboardTitleControlStyle");
    }
}
