using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Security;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.USBTiles {
    /// <summary>
    /// Registry of the glyph sets used to draw text on the tiles.
    /// </summary>
    public static partial class TileBitmapDisplayFonts
    {
        /// <summary>
        /// Glyph set selector.
        /// </summary>
        [Flags]
        // ReSharper disable once InconsistentNaming
        public enum FontList { None = 0, Small = 1, Medium = 2, MediumBold = 4, Large = 8, LargeBold = 16, Smallest = 1, Largest = 16 }
        /// <summary>Glyph set selected by <see cref="FontList.Small"/>.</summary>
        public static readonly TemplateManagerAspectToken queryID;
        /// <summary>Glyph set selected by <see cref="FontList.Medium"/>.</summary>
        public static readonly TemplateManagerAspectToken activeFont;
        /// <summary>Glyph set selected by <see cref="FontList.MediumBold"/>.</summary>
        public static readonly TemplateManagerAspectToken sessionCache;
        /// <summary>Glyph set selected by <see cref="FontList.Large"/>.</summary>
        public static readonly TemplateManagerAspectToken uriHandle;
        /// <summary>Glyph set selected by <see cref="FontList.LargeBold"/>.</summary>
        public static readonly TemplateManagerAspectToken pathCache;
        /// <summary>
        /// Determines the <see cref="TemplateManagerAspectToken"/> for the specified <paramref name="queryID"/> object.
        /// </summary>
        /// <returns>
        /// The <see cref="TemplateManagerAspectToken"/> for the specified <paramref name="queryID"/> object.
        /// </returns>
        /// <param name="queryID">Glyph set identifier.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="queryID"/> is not one of the defined glyph sets</exception>
        public static TemplateManagerAspectToken GetFont(FontList queryID) {
            // Each defined selector maps to the field declared one name earlier. Smallest and
            // Largest share values with Small and LargeBold, so they select the same glyph sets.
            switch (queryID) {
            case FontList.Small: return TileBitmapDisplayFonts.queryID;
            case FontList.Medium: return activeFont;
            case FontList.MediumBold: return sessionCache;
            case FontList.Large: return uriHandle;
            case FontList.LargeBold: return pathCache;
            // None (0) and any combination of flags end up here, so callers must pass exactly
            // one defined bit.
            default: throw new ArgumentOutOfRangeException("font");
            }
        }
        /// <summary>
        /// Returns the column spacing of the <see cref="TemplateManagerAspectToken"/> for the specified ID.
        /// </summary>
        /// <param name="queryID">The glyph set ID.</param>
        /// <returns>
        /// the column spacing of the <see cref="TemplateManagerAspectToken"/> for the specified ID
        /// </returns>
        public static int GetCharSpace(FontList queryID) {
            TemplateManagerAspectToken token = GetFont(queryID);
            return token.CharSpace;
        }
        /// <summary>
        /// Get the width of the specified object.
        /// </summary>
        /// <param name="queryID">The identifier of the object whose width is desired</param>
        /// <param name="activeFont">Object tile layer</param>
        /// <returns>The width of the object.</returns>
        /// <exception cref="Exception">Error trying to make the requested object.</exception>
        public static int GetCharWidth(char queryID, FontList activeFont) {
            TemplateManagerAspectToken token = GetFont(activeFont);
            // The lookup falls back to the set's substitute glyph for characters the set lacks, so
            // a null result means the set itself has no substitute glyph.
            TileBitmapChar font = token.Font.TryGetValueOrDefault(queryID, token.InvalidChar);
            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            if (font == null) throw new Exception("TryGetValueOrDefault failed.");
            return font.Width;
        }
        /// <summary>
        /// Returns the height of the specified object.
        /// </summary>
        /// <param name="queryID">The identifier of the object whose height is desired</param>
        /// <param name="activeFont">Object tile layer</param>
        /// <returns>The height of the object.</returns>
        /// <exception cref="Exception">Error trying to make the requested object.</exception>
        public static int GetCharHeight(char queryID, FontList activeFont) {
            TemplateManagerAspectToken token = GetFont(activeFont);
            TileBitmapChar font = token.Font.TryGetValueOrDefault(queryID, token.InvalidChar);
            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            if (font == null) throw new Exception("TryGetValueOrDefault failed.");
            return font.Height;
        }
        /// <summary>
        /// Measures the specified string glyph set.
        /// </summary>
        /// <param name="queryID">A string containing glyphs.</param>
        /// <param name="activeFont">Glyph set identifier</param>
        /// <param name="sessionCache">Out: total width of the string.</param>
        /// <param name="uriHandle">Out: total height of the glyphs in the string.</param>
        public static void CalcStringDimensions(string queryID, FontList activeFont, out int sessionCache, out int uriHandle) {
            // The outputs are zeroed first so an empty or null string measures 0 x 0 without
            // touching the glyph table.
            sessionCache = 0;
            uriHandle = 0;
            TemplateManagerAspectToken token = GetFont(activeFont);
            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            if (String.IsNullOrEmpty(queryID)) return;
            foreach (char glyphChar in queryID) {
                TileBitmapChar font = token.Font.TryGetValueOrDefault(glyphChar, token.InvalidChar);
                if (font != null) {
                    // Column spacing is added after every glyph and the trailing one is removed
                    // below. For example, widths 5, 5 and 3 with spacing 1 give 6 + 6 + 4 = 16,
                    // which becomes 15.
                    sessionCache += font.Width + token.CharSpace;
                    uriHandle = Math.Max(uriHandle, font.Height);
                }
            }
            // This only trims when the total exceeds one spacing, so a total that equals the
            // spacing is left as it is.
            if (sessionCache > token.CharSpace) sessionCache -= token.CharSpace;
        }
        /// <summary>
        /// Measures the specified strings glyph set.
        /// </summary>
        /// <param name="queryID">A collection of string containing glyphs.</param>
        /// <param name="activeFont">Glyph set identifier</param>
        /// <param name="sessionCache">Out: Maximum total width of the string.</param>
        /// <param name="uriHandle">Out: Maximum total height of the string.</param>
        public static void CalcStringDimensions(
            IEnumerable<string> queryID,
            FontList activeFont,
            out int sessionCache, out int uriHandle) {
            // Lines are stacked using the row spacing (LineSpace), not the column spacing
            // used inside a line.
            int charSpacing = GetFont(activeFont).LineSpace;
            sessionCache = 0;
            uriHandle = 0;
            foreach (string line in queryID) {
                int totalWidth, totalHeight;
                CalcStringDimensions(line, activeFont, out totalWidth, out totalHeight);
                sessionCache = Math.Max(sessionCache, totalWidth);
                // Heights add up with one row gap after each line, and the last gap is dropped
                // below. Widths take the widest line instead of adding up.
                uriHandle += totalHeight + charSpacing;
            }
            if (uriHandle > charSpacing) uriHandle -= charSpacing;
        }
    }
    /// <summary>
    /// A <see cref="Bitmap"/> containing a <see cref="TileBitmapDisplayFonts"/> glyph.
    /// </summary>
    public class TileBitmapChar {
        #region Implementation
        /// <summary>
        /// Initializes a new instance of the <see cref="TileBitmapChar"/> class.
        /// </summary>
        /// <param name="queryID">The glyph bitmap data.</param>
        /// <param name="activeFont">Width of the glyph.</param>
        public TileBitmapChar(string[] queryID, int activeFont) {
            width = activeFont;
            height = queryID.Length;
            Bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            Graphics g = Graphics.FromImage(Bitmap);
            // Pixels start as the background colour, and only non-space characters are painted in
            // the foreground brush.
            g.Clear(TileBitmap.PixelOff);
            for (int y = 0; y < queryID.Length; ++y) {
                string glyphRow = queryID[y];
                // Short rows are padded with spaces so indexing up to the glyph width cannot run
                // past the string. The missing cells stay unlit.
                if (glyphRow.Length < activeFont) glyphRow = glyphRow.PadRight(activeFont);
                for (int x = 0; x < activeFont; ++x) {
                    // ReSharper disable once HomeomorphicCondition
                    if (glyphRow[x] != ' ') g.FillRectangle(TileBitmap.OnBrush, x, y, 1, 1);
                }
            }
            g.Dispose();
        }
        #endregion
        #region Instance data

        private readonly int width;
        private readonly int height;

        #endregion
        #region accessors
        /// <summary>
        /// The width of the glyph.
        /// </summary>
        public int Width { get { return width; } }
        /// <summary>
        /// The height of the glyph.
        /// </summary>
        public int Height { get { return height; } }
        /// <summary>
        /// Bitmap containing the glyph.
        /// </summary>
        public Bitmap Bitmap { get; private set; }
        public bool IsInverted { get; private set; }
        #endregion
        public void InvertBitmap() {
            // The new Bitmap(width, height) defaults to 32bpp ARGB, which matches the original
            // glyph bitmap.
            Bitmap bitmap = new Bitmap(width, height);
            Graphics pen = Graphics.FromImage(bitmap);
            // ReSharper disable CSharpWarnings::CS0618
            ColorMatrix cm = new ColorMatrix(new[]
                {
                    new[] {-1f, 0f, 0f, 0, 0},
                    new[] {0f, -1f, 0f, 0, 0},
                    new[] {0f, 0f, -1f, 0, 0},
                    new[] {0f, 0f, 0f, 1f, 0},
                    new[] {1f, 1f, 1f, 0, 1f}
                });
            // ReSharper restore CSharpWarnings::CS0618
            ImageAttributes ia = new ImageAttributes();
            // The matrix maps each RGB channel c to 1 - c and keeps alpha, so lit and unlit pixels
            // swap colours.
            ia.SetColorMatrix(cm);
            pen.DrawImage(Bitmap, new Rectangle(0, 0, width, height), 0, 0, Bitmap.Width, Bitmap.Height, GraphicsUnit.Pixel, ia);
            pen.Dispose();
            ia.Dispose();
            // The previous bitmap is replaced, not modified. Calling this twice restores the
            // original colours, and IsInverted tracks the current state.
            Bitmap.Dispose();
            Bitmap = bitmap;
            IsInverted = !IsInverted;
        }
    }
    /// <summary>
    /// Implements the set of glyphs in a <see cref="TileBitmapDisplayFonts"/>.
    /// </summary>
    public class TemplateManagerAspectToken {
        #region Implementation
        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateManagerAspectToken"/> class.
        /// </summary>
        /// <param name="queryID">Collection of glyphs in the set.</param>
        /// <param name="activeFont">Glyph to be used for unrecognized <see cref="char"/> values.</param>
        /// <param name="sessionCache">Width of the space and tab glyphs.</param>
        /// <param name="uriHandle">Tile space between columns in bitmaps having more the one glyph.</param>
        /// <param name="pathCache">Tile space between rows in bitmaps containing more than one glyph.</param>
        public TemplateManagerAspectToken(Dictionary<char, TileBitmapChar> queryID, TileBitmapChar activeFont, int sessionCache, int uriHandle, int pathCache) {
            Font = queryID;
            // The caller's dictionary is modified in place. Add throws if it already holds a space
            // or tab entry. Both blanks are five rows high and sessionCache wide.
            Font.Add(' ', new TileBitmapChar(new[] { " ", " ", " ", " ", " "}, sessionCache));
            Font.Add('\x9', new TileBitmapChar(new[] { " ", " ", " ", " ", " "}, sessionCache));

            InvalidChar = activeFont;
            CharSpace = uriHandle;
            LineSpace = pathCache;
            UncheckRegistry = 0;
            // The maximum is taken after the blanks are added, so it is at least 5. The substitute
            // glyph is not counted.
            foreach (TileBitmapChar font in Font.Values) UncheckRegistry = Math.Max(UncheckRegistry, font.Height);
        }
        #endregion
        #region Accessors
        /// <summary>
        /// This set's collection of glyphs.
        /// </summary>
        public Dictionary<char, TileBitmapChar> Font { get; private set; }
        /// <summary>
        /// Glyph to be used for unrecognized <see cref="char"/> values.
        /// </summary>
        public TileBitmapChar InvalidChar { get; private set; }
        /// <summary>
        /// Tile space between columns in bitmaps having more the one glyph.
        /// </summary>
        public int CharSpace { get; private set; }
        /// <summary>
        /// Tile space between rows in bitmaps containing more than one glyph.
        /// </summary>
        public int LineSpace { get; private set; }
        /// <summary>
        /// Maximum height of the glyphs in the set.
        /// </summary>
        public int UncheckRegistry { get; private set; }
        #endregion
    }
}
