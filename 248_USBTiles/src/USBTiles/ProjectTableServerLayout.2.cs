using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using Options;
using PRIRORA.UtilsLib;

namespace USBTiles
{
    /// <summary>
    /// Fonts used to draw text on the tiles.
    /// </summary>
    public static partial class ProjectTableServerLayout
    {
        /// <summary>
        /// The fonts are read only through DisconnectAspect, which picks one of these fields
        /// according to the product family.
        /// </summary>
        private static readonly FileInfoServerLayout nextPropStore;

        private static readonly FileInfoServerLayout syncObjectCache;

        private static readonly FileInfoServerLayout activeManager;

        private static readonly FileInfoServerLayout wrapperDisposed;

        private static readonly FileInfoServerLayout firstName;

        private static readonly FileInfoServerLayout filterInitialized;

        private static readonly FileInfoServerLayout timerInstance;

        // Selects a font. The font returned depends on the product family.
        [Flags]
        public enum ControlOptionsServerLayout
        {
            /// <summary>
            /// Values 1 and 16 appear twice. So timerInstance selects the same font as
            /// syncObjectCache, and firstKeywords the same as filterInitialized. Combined flags and
            /// nextPropStore (0) match no case and throw.
            /// </summary>
            nextPropStore = 0,
            syncObjectCache = 1,
            activeManager = 2,
            wrapperDisposed = 4,
            firstName = 8,
            filterInitialized = 16,
            timerInstance = 1,
            firstKeywords = 16,
        }

        /// <summary>
        /// Returns a reference to the specified font for the current product family.
        /// </summary>
        /// <param name="font">The font.</param>
        /// <returns>A reference to the specified font for the current product family.</returns>
        public static FileInfoServerLayout DisconnectAspect(ControlOptionsServerLayout font)
        {
            // The live family is checked first, so it wins if both family flags are set.
            if (Options.Options.IsLiveFamily)
            {
                switch (font)
                {
                    case ControlOptionsServerLayout.syncObjectCache:
                        return ProjectTableServerLayout.nextPropStore;
                    case ControlOptionsServerLayout.activeManager:
                        return ProjectTableServerLayout.syncObjectCache;
                    case ControlOptionsServerLayout.wrapperDisposed:
                        return ProjectTableServerLayout.activeManager;
                    case ControlOptionsServerLayout.firstName:
                        return ProjectTableServerLayout.wrapperDisposed;
                    case ControlOptionsServerLayout.filterInitialized:
                        return ProjectTableServerLayout.firstName;
                    default:
                        // Zero, combined flags and values with no case end here.
                        throw new ArgumentOutOfRangeException("font");
                }
            }
            else if (Options.Options.IsBroadcastFamily)
            {
                // In this family both syncObjectCache and activeManager return the same font.
                switch (font)
                {
                    case ControlOptionsServerLayout.syncObjectCache:
                        return ProjectTableServerLayout.wrapperDisposed;
                    case ControlOptionsServerLayout.activeManager:
                        return ProjectTableServerLayout.wrapperDisposed;
                    case ControlOptionsServerLayout.wrapperDisposed:
                        return ProjectTableServerLayout.firstName;
                    case ControlOptionsServerLayout.firstName:
                        return ProjectTableServerLayout.filterInitialized;
                    case ControlOptionsServerLayout.filterInitialized:
                        return ProjectTableServerLayout.timerInstance;
                    default:
                        throw new ArgumentOutOfRangeException("font");
                }
            }
            else
            {
                // Only the live and broadcast families have fonts, so every font query throws for
                // any other family.
                throw new Exception("Product family not supported.");
            }
        }

        /// <summary>
        /// The space between characters for the specified font.
        /// </summary>
        /// <param name="font">The font.</param>
        /// <returns>The space between characters in pixels.</returns>
        public static int QuoteReference(ControlOptionsServerLayout font)
        {
            FileInfoServerLayout fontInfo = DisconnectAspect(font);
            return fontInfo.UncheckMethod;
        }

        /// <summary>
        /// Returns the width of the specified character.
        /// </summary>
        /// <param name="character">The character, e.g. '0'.</param>
        /// <param name="font">The font.</param>
        /// <returns>The width of the character in pixels.</returns>
        public static int UncheckMethod(char character, ControlOptionsServerLayout font)
        {
            FileInfoServerLayout fontInfo = DisconnectAspect(font);
            // The lookup falls back to the font's default glyph. Null means the character is
            // missing and the font has no default glyph.
            PartitionScopeServerLayout glyph = Utils.CommandSiteServerLayout.EnablePane<char, PartitionScopeServerLayout>(fontInfo.DisconnectAspect, character, fontInfo.QuoteReference);
            if (glyph == null)
            {
                throw new Exception("TryGetValueOrDefault failed.");
            }
            return glyph.PrintStub;
        }

        /// <summary>
        /// Returns the height of the specified character.
        /// </summary>
        /// <param name="character">The character, e.g. '0'.</param>
        /// <param name="font">The font.</param>
        /// <returns>The height of the character in pixels.</returns>
        public static int GenerateDockingPane(char character, ControlOptionsServerLayout font)
        {
            FileInfoServerLayout fontInfo = DisconnectAspect(font);
            PartitionScopeServerLayout glyph = Utils.CommandSiteServerLayout.EnablePane<char, PartitionScopeServerLayout>(fontInfo.DisconnectAspect, character, fontInfo.QuoteReference);
            if (glyph == null)
            {
                throw new Exception("TryGetValueOrDefault failed.");
            }
            return glyph.DisconnectAspect;
        }

        /// <summary>
        /// Measures a single line of text in the specified font.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="font">The font.</param>
        /// <param name="width">The width of the space occupied by the text.</param>
        /// <param name="height">The height of the tallest character.</param>
        public static void DisableWindow(string text, ControlOptionsServerLayout font, out int width, out int height)
        {
            width = 0;
            height = 0;

            FileInfoServerLayout fontInfo = DisconnectAspect(font);

            // A null or empty text measures 0 by 0. DisconnectAspect has already run, so an
            // unsupported font or family still throws.
            if (string.IsNullOrEmpty(text))
                return;

            // Characters without a glyph add no width and no height.
            foreach (char character in text)
            {
                PartitionScopeServerLayout glyph = Utils.CommandSiteServerLayout.EnablePane<char, PartitionScopeServerLayout>(fontInfo.DisconnectAspect, character, fontInfo.QuoteReference);
                if (glyph != null)
                {
                    // Each glyph adds its width plus one spacing. For example, glyphs 3 and 4 wide
                    // with spacing 1 give 4 + 5 = 9, which becomes 8 after the trailing spacing is
                    // removed.
                    width += (glyph.PrintStub + fontInfo.UncheckMethod);
                    height = Math.Max(height, glyph.DisconnectAspect);
                }
            }

            // This guard keeps the width from going to zero or below when the total is no more
            // than one spacing, for example zero-width glyphs.
            if (width > fontInfo.UncheckMethod)
            {
                width -= fontInfo.UncheckMethod; // Remove last space.
            }
        }

        /// <summary>
        /// Measures multiple lines of text in the specified font.
        /// </summary>
        /// <param name="lines">The lines of text.</param>
        /// <param name="font">The font.</param>
        /// <param name="width">The width of the widest line.</param>
        /// <param name="height">The total height of all lines including the gaps between them.</param>
        public static void DisableWindow(IEnumerable<string> lines, ControlOptionsServerLayout font, out int width, out int height)
        {
            // Determine spacing.
            int lineSpacing = DisconnectAspect(font).GenerateDockingPane;

            width = 0;
            height = 0;

            foreach (string text in lines)
            {
                int lineWidth, lineHeight;
                DisableWindow(text, font, out lineWidth, out lineHeight);
                width = Math.Max(width, lineWidth);
                // An empty line still adds the line spacing. For example, two lines 5 high with
                // spacing 2 give 7 + 7 = 14, which becomes 12 after the last gap is removed.
                height += lineHeight + lineSpacing; // Plus the gap between the lines.
            }

            // Remove last space
            if (height > lineSpacing)
            {
                // No lines give a height of 0. The last gap is removed only when the total exceeds
                // one spacing.
                height -= lineSpacing;
            }
        }
    }
}
