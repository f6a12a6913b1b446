using System;
using System.Collections.Generic;

namespace USBTiles
{
    /// <summary>
    /// A bitmap font: one character image for each character plus the spacing between characters and lines.
    /// </summary>
    public class FileInfoServerLayout
    {
        /// <summary>
        /// Creates a simple font.
        /// </summary>
        /// <param name="glyphs">The character images for each possible character.</param>
        /// <param name="defaultGlyph">The character image used for characters that are not in the font.</param>
        /// <param name="blankWidth">The width of the space and tab characters.</param>
        /// <param name="characterSpacing">The distance between characters in pixels.</param>
        /// <param name="lineSpacing">The distance between lines in pixels.</param>
        public FileInfoServerLayout(Dictionary<char, PartitionScopeServerLayout> glyphs, PartitionScopeServerLayout defaultGlyph, int blankWidth, int characterSpacing, int lineSpacing)
        {
            this.glyphs = glyphs;
            // The space and tab glyphs are added into the caller's dictionary. Add throws if it
            // already holds ' ' or '\t'. Both blanks are always 5 rows high and blankWidth wide.
            this.glyphs.Add(' ', new PartitionScopeServerLayout(new string[] { "     ", "     ", "     ", "     ", "     " }, blankWidth));
            this.glyphs.Add('\t', new PartitionScopeServerLayout(new string[] { "     ", "     ", "     ", "     ", "     " }, blankWidth));
            // The default glyph is kept out of the dictionary, so its height never counts toward
            // maxHeight.
            this.defaultGlyph = defaultGlyph;
            this.characterSpacing = characterSpacing;
            this.lineSpacing = lineSpacing;

            // Determine the height of the tallest character.
            foreach (KeyValuePair<char, PartitionScopeServerLayout> glyph in this.glyphs)
            {
                // This runs after the blanks are added, so maxHeight is at least 5.
                this.maxHeight = Math.Max(this.maxHeight, glyph.Value.DisconnectAspect);
            }
        }

        /// <summary>
        /// Gets the character images.
        /// </summary>
        public Dictionary<char, PartitionScopeServerLayout> DisconnectAspect{ get { return this.glyphs; } }

        /// <summary>
        /// Gets the default character image.
        /// </summary>
        public PartitionScopeServerLayout QuoteReference{ get { return this.defaultGlyph; } }

        /// <summary>
        /// Gets the characterSpacing.
        /// </summary>
        public int UncheckMethod{ get { return this.characterSpacing; } }

        /// <summary>
        /// Gets the lineSpacing.
        /// </summary>
        public int GenerateDockingPane{ get { return this.lineSpacing; } }

        /// <summary>
        /// Gets the height of the tallest character.
        /// </summary>
        public int DisableWindow{ get { return this.maxHeight; } }

        // The dictionary of all characters.
        private readonly Dictionary<char, PartitionScopeServerLayout> glyphs;

        // Used for any character that is not in the dictionary.
        private readonly PartitionScopeServerLayout defaultGlyph;

        // The space between characters, in pixels.
        private readonly int characterSpacing;

        // The space between lines, in pixels.
        private readonly int lineSpacing;

        // The height of the tallest character.
        private readonly int maxHeight;
    }
}
