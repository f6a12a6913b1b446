/*
 * Maps each LED colour to the resource key of the foreground text brush drawn on top of it. Every
 * colour except Black maps to the medium dark grey key, and Black maps to the standard foreground
 * text key. As with the fill table, the public property returns a new copy on every read.
 */
using System.Collections.Generic;
using System.ComponentModel.Design;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIUtils
{
    public static class BroadcastForegrounds
    {
        #region Resource Keys

        /// <summary>
        /// These are const, so their values are compiled into every assembly that uses them;
        /// changing a value requires recompiling those callers.
        /// </summary>
        public const string DarkGreyKey       = "SolidBrush.DarkGrey";
        public const string MediumDarkGreyKey = "SolidBrush.MediumDarkGrey";
        public const string MediumGreyKey     = "SolidBrush.MediumGrey";

        public const string StandardForegroundTextBrushKey = "StandardForegroundTextBrush";

        #endregion

        /// <summary>
        /// Returns the related brush resource key to a led colour.
        /// </summary>
        /// <returns>The led colour foreground brush resource key.</returns>
        public static Dictionary<LedColourType, string> FgBrushResourceKeyByLedColour {
            // Returns a new copy on each get, so callers cannot alter the shared table.
            get{ return new Dictionary<LedColourType, string>(keyByLedColour);}}
        /// <summary>
        /// This table includes NotSet, so a lookup for an unset colour still finds a key.
        /// </summary>
        private static readonly Dictionary<LedColourType, string> keyByLedColour = new Dictionary<LedColourType, string>()
        {
            { LedColourType.NotSet,        MediumDarkGreyKey },
            { LedColourType.White ,     MediumDarkGreyKey },
            { LedColourType.Red,        MediumDarkGreyKey },
            { LedColourType.Green,      MediumDarkGreyKey },
            { LedColourType.Blue,       MediumDarkGreyKey },
            { LedColourType.Cyan,       MediumDarkGreyKey },
            { LedColourType.Magenta,    MediumDarkGreyKey },
            { LedColourType.Yellow,     MediumDarkGreyKey },
            { LedColourType.Orange,     MediumDarkGreyKey },
            { LedColourType.Purple,     MediumDarkGreyKey },
            { LedColourType.LightGreen, MediumDarkGreyKey },
            { LedColourType.Pink,       MediumDarkGreyKey },
            { LedColourType.LightBlue,  MediumDarkGreyKey },
            { LedColourType.Black,      StandardForegroundTextBrushKey },
        };
    }
}
