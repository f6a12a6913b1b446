/*
 * Keeps an off-screen 32-bit ARGB bitmap for one tile, draws bars, pointers, dividers and fitted
 * text onto it, and turns its pixels into LED bytes. Every drawing call, and the saving and
 * copying of pixels, goes through one static lock. Text drawing tries fonts from the largest flag
 * in the font set downwards, first wrapping at word boundaries and then splitting words by letter.
 * When nothing fits and abbreviation is allowed, it retries with a dictionary abbreviation, then
 * with vowels removed, then with an ellipsis-ended string. GetBitmapData copies the pixel buffer
 * into a TileBitmapData, and ToLedBytes packs that copy into one bit per pixel, with eight stacked
 * rows per byte.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

using PRIRORA.RalneRen;

namespace USBTiles {
    /// <summary>
    /// Instances are mutable canvases: each public drawing method paints straight into the owned
    /// bitmap, so later calls overwrite earlier pixels.
    /// </summary>
    public class TileBitmap {
        /// <summary>
        /// ToLedBytes reads four bytes per pixel, with blue, green and red at offsets 0, 1 and 2,
        /// which is how this format lies in memory.
        /// </summary>
        public const PixelFormat BitmapPixelFormat = PixelFormat.Format32bppArgb;

        public readonly int Width;
        public readonly int Height;
        /// <summary>
        /// Owned by this instance together with graphics, which draws into it; both are released
        /// only by the finalizer.
        /// </summary>
        readonly Bitmap bitmap;
        readonly Graphics graphics;

        /// <summary>
        /// ToLedBytes turns dark pixels into set bits and light ones into clear bits, so the white
        /// background means an unlit LED.
        /// </summary>
        public static readonly Color ForegroundColor = Color.Black;
        public static readonly Color BackgroundColor = Color.White;
        /// <summary>
        /// These brushes and pens are static and shared by every instance, as is the lock that
        /// guards drawing with them.
        /// </summary>
        public static readonly Brush ForegroundBrush = new SolidBrush(ForegroundColor);
        public static readonly Brush BackgroundBrush = new SolidBrush(BackgroundColor);
        public static readonly Pen ForegroundPen = new Pen(ForegroundBrush, 1.0f);
        public static readonly Pen BackgroundPen = new Pen(BackgroundBrush, 1.0f);
        /// <summary>
        /// Loaded from a path relative to the current working directory when the type is
        /// initialised; if loading throws, the type cannot be used at all.
        /// </summary>
        public static readonly Bitmap HatchingBitmap = new Bitmap("UsbTileImages\\Hatching-Bitmap.bmp");
        /// <summary>
        /// Static, so drawing in any instance waits for drawing, saving or pixel copying in every
        /// other instance.
        /// </summary>
        static readonly object drawLock = new object();

        /// <summary>
        /// Characters that separate words when DrawText splits text; runs of them would give empty
        /// entries, which the split discards.
        /// </summary>
        readonly char[] wordSeparators = new char[] { ' ', '\r', '\n', '\t' };



        /// <summary>
        /// The bitmap is created and cleared to the background colour before any drawing, so a new
        /// tile starts all white.
        /// </summary>
        public TileBitmap(int width, int height) {
            Width = width;
            Height = height;

            bitmap = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
            graphics = Graphics.FromImage(bitmap);
            // Without anti-aliasing, lines and rectangles produce only the pen or brush colour, so
            // no grey edge pixels land near the LED threshold.
            graphics.SmoothingMode = SmoothingMode.None;

            Clear();
        }

        /// <summary>
        /// Disposal happens only here, when the garbage collector finalises the object; there is no
        /// Dispose method, so the GDI+ handles live until then.
        /// </summary>
        ~TileBitmap() {
            if (graphics != null) graphics.Dispose();
            if (bitmap != null) bitmap.Dispose();
        }

        public int HalfWidth {
            get { return Width / 2; }
        }

        public int HalfHeight {
            get { return Height / 2; }
        }

        public int QuarterWidth {
            get { return HalfWidth / 2; }
        }

        /// <summary>
        /// Integer halving rounds down twice: for a width of 30, HalfWidth is 15, QuarterWidth 7
        /// and ThreeQuarterWidth 22.
        /// </summary>
        public int ThreeQuarterWidth {
            get { return HalfWidth + QuarterWidth; }
        }

        public int QuarterHeight {
            get { return HalfHeight / 2; }
        }

        public int ThreeQuarterHeight {
            get { return HalfHeight + QuarterHeight; }
        }

        /// <summary>
        /// For a height of 32, ThirdHeight is 10 and TwoThirdsHeight 20, not 21, because the third
        /// is rounded before doubling.
        /// </summary>
        public int ThirdHeight {
            get { return Height / 3; }
        }

        public int TwoThirdsHeight {
            get { return ThirdHeight * 2; }
        }

        /// <summary>
        /// One bit per pixel: a 64 by 32 tile needs 256 bytes, the same size ToLedBytes allocates.
        /// </summary>
        public int LedByteCount {
            get { return Width * Height / 8; }
        }



        /// <summary>
        /// Fills the whole bitmap with white, which ToLedBytes reads as all LEDs off.
        /// </summary>
        public void Clear() {
            lock (drawLock) {
                graphics.Clear(BackgroundColor);
            }
        }

        public void ClearRectangle(int x, int y, int width, int height) {
            lock (drawLock) {
                graphics.FillRectangle(BackgroundBrush, x, y, width, height);
            }
        }

        public void FillRectangle(Brush brush, int x, int y, int width, int height) {
            lock (drawLock) {
                graphics.FillRectangle(brush, x, y, width, height);
            }
        }

        public void DrawRectangle(Pen pen, int x, int y, int width, int height) {
            lock (drawLock) {
                graphics.DrawRectangle(pen, x, y, width, height);
            }
        }

        /// <summary>
        /// A null image is ignored, though the lock is still taken.
        /// </summary>
        public void DrawBitmap(Bitmap image, int x, int y) {
            lock (drawLock) {
                if (image != null) {
                    graphics.DrawImage(image, x, y);
                }
            }
        }

        public void DrawLine(Point from, Point to) {
            lock (drawLock) {
                graphics.DrawLine(ForegroundPen, from, to);
            }
        }

        public void DrawLine(int x1, int y1, int x2, int y2) {
            lock (drawLock) {
                graphics.DrawLine(ForegroundPen, x1, y1, x2, y2);
            }
        }

        public void DrawLine(Pen pen, Point from, Point to) {
            lock (drawLock) {
                graphics.DrawLine(pen, from, to);
            }
        }

        public void DrawLine(Pen pen, int x1, int y1, int x2, int y2) {
            lock (drawLock) {
                graphics.DrawLine(pen, x1, y1, x2, y2);
            }
        }

        /// <summary>
        /// Fills a one-pixel rectangle through FillRectangle, which takes the draw lock.
        /// </summary>
        public void DrawPixel(Brush brush, int x, int y) {
            FillRectangle(brush, x, y, 1, 1);
        }

        /// <summary>
        /// GDI+ DrawRectangle covers one pixel more than the size it is given, so passing width - 1
        /// and height - 1 makes the outline occupy exactly columns left to left + width - 1 and
        /// rows top to top + height - 1.
        /// </summary>
        void DrawBorder(int left, int top, int width, int height) {
            DrawRectangle(ForegroundPen, left, top, width - 1, height - 1);
        }

        /// <summary>
        /// Puts a single tick at column left + marker in the top and bottom rows and draws the
        /// border one row in, from top + 1 to top + height - 2. Example: left 10, marker 5, top 0
        /// and height 8 give ticks at (15, 0) and (15, 7) and a border over rows 1 to 6.
        /// </summary>
        void DrawMarkedBorder(int marker, int left, int top, int width, int height) {
            int baseRow = left + marker;
            DrawPixel(ForegroundBrush, baseRow, top);
            DrawPixel(ForegroundBrush, baseRow, top - 1 + height);
            DrawBorder(left, top + 1, width, height - 2);
        }

        /// <summary>
        /// value is the number of filled columns inside the border and should stay between 0 and
        /// width - 2. Example: width 20 and value 6 fill columns left + 1 to left + 6 and clear the
        /// 12 columns left + 7 to left + 18, ending just inside the right edge.
        /// </summary>
        public void DrawBar(int value, int left, int top, int width, int height) {
            DrawBorder(left, top, width, height);
            FillRectangle(ForegroundBrush, left + 1, top + 1, value, height - 2);
            FillRectangle(BackgroundBrush, left + 1 + value, top + 1, width - value - 2, height - 2);
        }

        /// <summary>
        /// With a marker, the interior is rows top + 2 to top + height - 3, inside the inset border
        /// that DrawMarkedBorder draws.
        /// </summary>
        public void DrawBar(int value, int? marker, int left, int top, int width, int height) {
            if (marker != null) {
                DrawMarkedBorder(marker.Value, left, top, width, height);
                FillRectangle(ForegroundBrush, left + 1, top + 2, value, height - 4);
                FillRectangle(BackgroundBrush, left + 1 + value, top + 2, width - value - 2, height - 4);
            } else {
                // Without a marker, the plain bar is shrunk by one row above and below so its
                // border and fill sit on the same rows as the marked form.
                DrawBar(value, left, top + 1, width, height - 2);
            }
        }

        /// <summary>
        /// Draws a block three pixels wide centred on column left + position, over rows top + 2 to
        /// top + height - 3. Nothing inside the border is cleared, so whatever was drawn there
        /// before stays unless the caller clears it.
        /// </summary>
        public void DrawPointer(int position, int? marker, int left, int top, int width, int height) {
            if (marker != null) {
                DrawMarkedBorder(marker.Value, left, top, width, height);
            } else {
                DrawBorder(left, top, width, height);
            }
            FillRectangle(ForegroundBrush, left + position - 1, top + 2, 3, height - 4);
        }


        
        public void DrawCentredBar(int barWidth, bool inverted, int left, int top, int width, int height) {
            Brush toFill = inverted ? BackgroundBrush : ForegroundBrush;
            Brush baseBrush = inverted ? ForegroundBrush : BackgroundBrush;
            // A zero or negative width is raised to 1 so that a single column still shows.
            if (barWidth <= 0) barWidth = 1;
            // Example: width 20 and barWidth 6 give fillSpace 7, so the bar covers left + 7 to
            // left + 12 and leaves six interior columns on each side of it; inverted swaps the bar
            // and base colours.
            int fillSpace = (width - barWidth) / 2;
            int baseRow = top + 1;
            int baseHeight = height - 2;
            DrawBorder(left, top, width, height);
            // The whole interior is painted with the base colour first, so a bar narrower than the
            // last one leaves nothing behind.
            FillRectangle(baseBrush, left + 1, baseRow, width - 2, baseHeight);
            FillRectangle(toFill, left + 1 + fillSpace - 1, baseRow, barWidth, baseHeight);
        }

        /**
         * <summary>Write some text into the whole bitmap, centred, shrinking or shortening it if need be.</summary>
         * 
         * @param text           The text to write.
         * 
         * @param uppercase      If true, the text is converted to upper case first.
         * 
         * @param fonts          The fonts that may be used.
         * 
         * @return True if the text, or a shortened version of it, could be printed.
         */
        public bool DrawText(string text, bool uppercase = true, ProjectTableServerLayout.ControlOptionsServerLayout fonts = ProjectTableServerLayout.ControlOptionsServerLayout.activeManager) {
            // Uses the whole bitmap, centred both ways, with abbreviation allowed.
            return DrawText(text, 0, 0, Width, Height, fonts, uppercase, StringAlignment.Center, StringAlignment.Center);
        }

        /**
         * <summary>Print text on one line.  If it is too wide, the last suffixLength letters are printed
         * right-aligned at full size and the leading part of the text is fitted into the space left of them.</summary>
         */
        public bool DrawTextWithSuffix(string text, int suffixLength, int left, int top, int width, int height, ProjectTableServerLayout.ControlOptionsServerLayout fonts = ProjectTableServerLayout.ControlOptionsServerLayout.activeManager, bool uppercase = true) {
            int fullTextWidth, dummy;
            // Text is upper-cased once here, so each DrawText call below is told not to do it
            // again.
            if (uppercase) text = text?.ToUpper();
            ProjectTableServerLayout.DisableWindow(text, fonts, out fullTextWidth, out dummy);
            // DisableWindow gives the pixel width of the whole string in fullTextWidth; if that
            // fits, or no suffix is wanted, the text is drawn in one piece with abbreviation
            // allowed.
            if (suffixLength == 0 || fullTextWidth <= width) {
                return DrawText(text, left, top, width, height, fonts, false, StringAlignment.Center, StringAlignment.Center, true);
            } else {
                // suffixLength must not exceed the text length, or Substring throws
                // ArgumentOutOfRangeException.
                var otherLinesStart = text.Length - suffixLength;
                var remainder = text.Substring(otherLinesStart);
                ProjectTableServerLayout.DisableWindow(remainder, fonts, out fullTextWidth, out dummy);
                // The suffix is never shortened, so if it alone is wider than the area, nothing is
                // drawn and false is returned.
                if (fullTextWidth > width) return false;
                // Example: width 40 with a suffix 12 pixels wide leaves 28 pixels. The prefix is
                // fitted into columns left to left+27, and the suffix is drawn from left+28.
                var firstLineWidth = width - fullTextWidth;
                var firstLine = text.Substring(0, otherLinesStart);
                // The suffix gets a box exactly its own width at the right edge, while the prefix
                // is left-aligned so that it butts against the suffix and may be abbreviated to
                // fit.
                var ret = DrawText(remainder, left + firstLineWidth, top, fullTextWidth, height, fonts, false, StringAlignment.Center, StringAlignment.Center, true);
                // &= still runs this call when the first one failed, so both halves are attempted
                // and the result is true only if both fit.
                ret &= DrawText(firstLine, left, top, firstLineWidth, height, fonts, false, StringAlignment.Near, StringAlignment.Center, true);
                return ret;
            }
        }

        /** <summary>Print text into a rectangle of the bitmap, using the largest font that fits.</summary>
         * 
         * <param text>                The text to print.</param>
         * 
         * <param left>                The left pixel of the area.</param>
         * 
         * <param top>                 The top pixel of the area.</param>
         * 
         * <param width>               The number of pixels available to draw text in.</param>
         * 
         * <param height>              The number of pixels available to draw text in.</param>
         * 
         * <param fonts>               The fonts that may be used.</param>
         * 
         * <param uppercase>           If true, the text is converted to upper case first.</param>
         * 
         * <param horizontalAlignment> Horizontal placement of the text and of each line.</param>
         * 
         * <param verticalAlignment>   Vertical placement of the text.</param>
         * 
         * <param abbreviate>          If true and the text does not fit, retry with abbreviated, vowel-less or
         *                             truncated text.</param>
         *
         * <param inverted>            If true, print white text on black, otherwise black text on white.</param>
         *
         * <param tightBackground>     If true, only the area around the text is filled with the background, otherwise
         *                             the whole area is.</param>
         * 
         * <returns>True if the text could be printed.</returns>
         */
        public bool DrawText(string text, int left, int top, int width, int height, ProjectTableServerLayout.ControlOptionsServerLayout fonts, bool uppercase = true, StringAlignment horizontalAlignment = StringAlignment.Center, StringAlignment verticalAlignment = StringAlignment.Center, bool abbreviate = true, bool inverted = false, bool tightBackground = false) {
            // inverted swaps the colours, so the background becomes black and the glyphs are
            // adjusted to match further down.
            var backgroundPixel = inverted ? ForegroundBrush : BackgroundBrush;
            // The area is cleared before the null check, so even a null text or an empty font set
            // blanks it unless tightBackground is set.
            if (!tightBackground) FillRectangle(backgroundPixel, left, top, width, height);

            // fonts is a set of flags; zero means there is no font to choose from.
            if (text == null || fonts == 0) return false;

            text = text.Trim();
            // Text made only of whitespace counts as drawn and leaves just the background.
            if (text == string.Empty) return true;

            if (uppercase) text = text.ToUpper();

            var layout = new TextLayout();
            // Fonts are tried from the largest flag in the set down to the smallest.
            layout.CurrentFont = LargestFont(fonts);
            var smallestFont = SmallestFont(fonts);
            var twoLines = new List<string>();
            var successful = false;

            do {
                // Pass 0 moves a word to the next line whenever it would fit a full line; pass 1
                // (oneLine true) skips that and fills each line by splitting words at letters,
                // which can pack text that word wrapping left too tall.
                for (int tryOneLine = 0; tryOneLine < 2; tryOneLine++) {
                    WordMeasure linePart;
                    linePart = new WordMeasure(); linePart.Layout = layout;

                    bool oneLine = (tryOneLine > 0);
                    twoLines.Clear();
                    // The words and their measurements are rebuilt for each pass and font, because
                    // the line building below consumes them from the front.
                    var words = text.Split(wordSeparators, StringSplitOptions.RemoveEmptyEntries).ToList();
                    words.ForEach(TrimWord);

                    linePart.WordWidths = new List<int>();
                    linePart.WordHeights = new List<int>();
                    words.ForEach(linePart.AddWord);

                    // charAboveWidth is the gap counted after each letter while fitting;
                    // charAboveHeight, the same value used as vertical spacing when drawing, is
                    // the gap between lines.
                    int spaceWidth = ProjectTableServerLayout.UncheckMethod(' ', layout.CurrentFont);
                    int charAboveWidth = ProjectTableServerLayout.QuoteReference(layout.CurrentFont);
                    int charAboveHeight = ProjectTableServerLayout.DisconnectAspect(layout.CurrentFont).GenerateDockingPane;
                    // twoLines can grow to any number of lines; the entry at index nextLine is the
                    // one being filled.
                    twoLines.Add("");

                    int nextLine = 0;
                    // baseRow counts the vertical pixels still free, starting at the full height.
                    int baseRow = height;

                    do {
                        int rowSpace = 0;
                        // rowAbove is the width still free on this line, and rowSpace is the
                        // tallest item placed on it so far.
                        int rowAbove = width;
                        bool thisLineStart = true;

                        do {
                            // A word after the first on a line also needs a space plus letter
                            // spacing on both sides of it; with letter spacing 1 and a 3-pixel
                            // space, that is 5 pixels.
                            int precedingSpace = thisLineStart ? 0 : charAboveWidth + spaceWidth + charAboveWidth;

                            int wordWidth = linePart.WordWidths[0] + precedingSpace;
                            // The word fits: it is appended, the free width shrinks, and it is
                            // removed from the front of all three lists together so they stay
                            // index-aligned.
                            if (wordWidth <= rowAbove) {
                                twoLines[nextLine] += (thisLineStart ? "" : " ") + words[0];
                                rowAbove -= wordWidth;
                                rowSpace = Math.Max(rowSpace, linePart.WordHeights[0]);
                                words.RemoveAt(0);
                                linePart.WordWidths.RemoveAt(0);
                                linePart.WordHeights.RemoveAt(0);
                                thisLineStart = false;
                                continue;
                            } else if (wordWidth <= width && (!oneLine)) {
                                rowAbove = 0;
                            } else if (! thisLineStart && rowAbove <= precedingSpace) {
                                rowAbove = 0;
                            } else {
                                // Otherwise the word is split: as many letters as fit go on this
                                // line and the rest stays at the front of the list, with a leading
                                // space made part of the word so that it is counted like a letter.
                                if (! thisLineStart) {
                                    rowAbove -= charAboveWidth;
                                    words[0] = " " + words[0];                            // Deal with spacing, inside
                                }
                                int lastWordLetter;
                                int lastWordWidth;
                                int lastWordHeight;
                                // Each letter costs its own width plus letter spacing; the loop
                                // stops at the first letter wider than what is left, so no letter
                                // straddles the end of the line.
                                for (lastWordLetter = 0, lastWordWidth = 0; lastWordLetter < words[0].Length && rowAbove > 0; ++lastWordLetter) {
                                    int nextLetter = ProjectTableServerLayout.UncheckMethod(words[0][lastWordLetter], layout.CurrentFont);
                                    if (nextLetter > rowAbove) break;
                                    rowAbove -= nextLetter + charAboveWidth;
                                    // The largest GenerateDockingPane value over the letters taken
                                    // goes into lastWordWidth, and that value is what is added to
                                    // rowSpace below, so it acts as the height of the piece.
                                    lastWordWidth = Math.Max(lastWordWidth, ProjectTableServerLayout.GenerateDockingPane(words[0][lastWordLetter], layout.CurrentFont));
                                }
                                twoLines[nextLine] += words[0].Substring(0, lastWordLetter);
                                rowSpace = Math.Max(rowSpace, lastWordWidth);
                                // Setting rowAbove to 0 forces the line to end after a split.
                                rowAbove = 0;
                                words[0] = words[0].Substring(lastWordLetter);
                                // The remainder is measured again, so its width and height cover
                                // only the letters that are left.
                                ProjectTableServerLayout.DisableWindow(words[0], layout.CurrentFont, out wordWidth, out lastWordHeight);
                                linePart.WordWidths[0] = wordWidth;
                                linePart.WordHeights[0] = lastWordHeight;
                                continue;
                            }
                        } while (words.Count > 0 && rowAbove > 0);

                        // A new empty entry is started for the next line; after the last line it
                        // stays empty and is carried into the layout.
                        twoLines.Add("");
                        if (nextLine != 0) baseRow -= charAboveHeight;
                        ++nextLine;
                        thisLineStart = true;
                        baseRow -= rowSpace;
                    } while (words.Count > 0 && baseRow > 0);

                    // Success needs every word placed and the used height not to exceed the area;
                    // the line loop can stop with words left once baseRow reaches 0.
                    successful = words.Count <= 0 && ! (baseRow < 0);
                    if (successful) break;
                }

                if (successful) break;

                // The font loop ends once the next font is below smallestFont.
                layout.CurrentFont = NextSmallerFont(layout.CurrentFont, fonts);
            } while (layout.CurrentFont >= smallestFont);

            if (!successful) {
                // Each retry shortens the text in one stage and recurses, starting again from the
                // largest font: first one dictionary abbreviation, then removal of the vowels
                // after the first letter, then an ellipsis ending. Text of a single character is
                // never shortened.
                if (abbreviate && text.Length > 1) {
                    string retryText;
                    // Only the first matching entry in the map's enumeration order is applied per
                    // call, but it replaces every match of that key; other keys can apply on
                    // deeper retries.
                    foreach (var repl in Abbreviations.Map) {
                        if (Regex.IsMatch(text, repl.Key, RegexOptions.IgnoreCase)) {
                            retryText = Regex.Replace(text, repl.Key, repl.Value.ToUpper(), RegexOptions.IgnoreCase);
                            // Retries always centre vertically and, with tightBackground left at
                            // its default, fill the whole area.
                            return DrawText(retryText, left, top, width, height, fonts, uppercase, horizontalAlignment, StringAlignment.Center, true, inverted);
                        }
                    }

                    String rest = text.Substring(1);
                    // The first letter is kept even if it is a vowel: SPEAKER becomes SPKR.
                    if (Regex.IsMatch(rest, "[AEIOUaeiou]")) {
                        retryText = text.Substring(0, 1) + Regex.Replace(rest, "[AEIOUaeiou]", "");
                    } else {
                        retryText = Utils.TextFileEventArgsServerLayout.QuoteReference(text, text.Length - (text.Last() != '…' ? 1 : 2)) + '…';
                    }

                    // An empty result is not retried and falls through to return false.
                    if (!string.IsNullOrEmpty(retryText)) {
                        return DrawText(retryText, left, top, width, height, fonts, uppercase, horizontalAlignment, StringAlignment.Center, true, inverted);
                    }
                }

                return false;
            }

            // Once a font fits, the final lines are measured again with it, including the trailing
            // empty entry.
            layout.FontInfo = ProjectTableServerLayout.DisconnectAspect(layout.CurrentFont);
            layout.LineWidths = new List<int>();
            layout.LineHeights = new List<int>();
            layout.Width = 0;
            layout.Height = 0;

            twoLines.ForEach(layout.AddLine);
            // Spacing is added once for each line after the first whose measured height is
            // positive, so a zero-height trailing entry adds none. Example: three 7-pixel lines
            // with spacing 1 and a zero-height last entry give 21 + 2 = 23.
            layout.Height += layout.LineHeights.Skip(1).Where(IsPositive).Sum(layout.LineSpacing);

            int toLeft = 0;
            switch (horizontalAlignment) {
                case StringAlignment.Near: toLeft = left; break;
                // Example: an area 64 pixels wide and a text block 40 pixels wide give toLeft =
                // left + 12.
                case StringAlignment.Center: toLeft = left + (width - layout.Width) / 2; break;
                case StringAlignment.Far: toLeft = left + width - layout.Width; break;
                default: throw new ArgumentOutOfRangeException("alignment");
            }

            int toTop = 0;
            switch (verticalAlignment) {
                case StringAlignment.Near: toTop = top; break;
                // Centring a block 23 pixels high in a height of 32 puts it at top + 4, since
                // integer division rounds 4.5 down.
                case StringAlignment.Center: toTop = top + (height - layout.Height) / 2; break;
                case StringAlignment.Far: toTop = top + height - layout.Height; break;
                default: throw new ArgumentOutOfRangeException("alignment");
            }

            // With tightBackground, only the block plus a one-pixel margin is painted, and the
            // rest of the area keeps its pixels.
            if (tightBackground) FillRectangle(backgroundPixel, toLeft - 1, toTop - 1, layout.Width + 2, layout.Height + 2);

            // One lock is held across all glyph drawing, so drawing from another thread cannot
            // interleave with a half-drawn string.
            lock (drawLock) {
                foreach (var nextLine in twoLines) {
                    // Widths and heights are taken from the front in the same order AddLine filled
                    // them, one pair per entry of twoLines.
                    var subTextWidth = layout.LineWidths[0];
                    var nextRow = layout.LineHeights[0];
                    layout.LineWidths.RemoveAt(0);
                    layout.LineHeights.RemoveAt(0);

                    int lineLeft;
                    switch (horizontalAlignment) {
                        case StringAlignment.Near: lineLeft = toLeft; break;
                        // Each line is aligned again inside the block: a 30-pixel line in a
                        // centred 40-pixel block starts 5 pixels right of toLeft.
                        case StringAlignment.Center: lineLeft = toLeft + (layout.Width - subTextWidth) / 2; break;
                        case StringAlignment.Far: lineLeft = toLeft + layout.Width - subTextWidth; break;
                        default: throw new ArgumentOutOfRangeException("alignment");
                    }

                    foreach (char letter in nextLine) {
                        // Characters for which no glyph is returned are skipped and do not move
                        // lineLeft.
                        PartitionScopeServerLayout glyph = Utils.CommandSiteServerLayout.EnablePane<char, PartitionScopeServerLayout>(layout.FontInfo.DisconnectAspect, letter, layout.FontInfo.QuoteReference);
                        if (glyph != null) {
                            // The call happens when the glyph's UncheckMethod flag and inverted
                            // disagree, so for a glyph whose flag is clear it runs only when
                            // drawing inverted text.
                            if (glyph.UncheckMethod ^ inverted) glyph.GenerateDockingPane();
                            graphics.DrawImage(glyph.QuoteReference, lineLeft, toTop);
                            lineLeft += glyph.PrintStub + layout.FontInfo.UncheckMethod;                  // horizontal spacing
                        }
                    }
                    // Every entry, including the empty last one, moves toTop down; since that
                    // entry comes last, this does not affect where anything is drawn.
                    toTop += nextRow + layout.FontInfo.GenerateDockingPane;                                 // vertical spacing
                }
            }

            return true;
        }

        /// <summary>
        /// Walks down the bit flags from current until it meets one that is in fonts. Example: with
        /// flags 8 and 2, current 8 checks 4 and returns 2; from 2 it checks 1 and stops at 0,
        /// which is less than any positive smallest font and so ends the font loop.
        /// </summary>
        static ProjectTableServerLayout.ControlOptionsServerLayout NextSmallerFont(ProjectTableServerLayout.ControlOptionsServerLayout current, ProjectTableServerLayout.ControlOptionsServerLayout fonts) {
            // A current value of 1 or less cannot be shifted further, so a fixed value is returned
            // instead.
            if ((int)current <= 1) return ProjectTableServerLayout.ControlOptionsServerLayout.nextPropStore;
            ProjectTableServerLayout.ControlOptionsServerLayout msb = (ProjectTableServerLayout.ControlOptionsServerLayout)((int)current >> 1);

            while (!fonts.HasFlag(msb) && msb > 0) msb = (ProjectTableServerLayout.ControlOptionsServerLayout)((int)msb >> 1);
            return msb;
        }

        /// <summary>
        /// Scans downward one bit at a time from filterInitialized, so flags above that value are
        /// never chosen; HasFlag of 0 is true, so at worst the scan stops at 0.
        /// </summary>
        static ProjectTableServerLayout.ControlOptionsServerLayout LargestFont(ProjectTableServerLayout.ControlOptionsServerLayout fonts) {
            ProjectTableServerLayout.ControlOptionsServerLayout msb = ProjectTableServerLayout.ControlOptionsServerLayout.filterInitialized;
            while (!fonts.HasFlag(msb)) msb = (ProjectTableServerLayout.ControlOptionsServerLayout)((int)msb >> 1);
            return msb;
        }

        /// <summary>
        /// Scans upward from syncObjectCache to the lowest flag that is present in fonts.
        /// </summary>
        static ProjectTableServerLayout.ControlOptionsServerLayout SmallestFont(ProjectTableServerLayout.ControlOptionsServerLayout fonts) {
            ProjectTableServerLayout.ControlOptionsServerLayout lsb = ProjectTableServerLayout.ControlOptionsServerLayout.syncObjectCache;
            while (!fonts.HasFlag(lsb)) lsb = (ProjectTableServerLayout.ControlOptionsServerLayout)((int)lsb << 1);
            return lsb;
        }

        /** <summary>Draw a horizontal divider, a vertical divider, or both through the centre of the image.</summary>
         * 
         * <param orientation>    Which divider lines to draw.</param>
         */
        public void DrawDividers(TileBitmap.LineOrientation orientation) {
            // The lines stop three pixels short of each edge: a horizontal divider in a tile 64
            // pixels wide runs from column 3 to column 60.
            if (orientation == TileBitmap.LineOrientation.Horizontal || orientation == TileBitmap.LineOrientation.Both) DrawLine(3, HalfHeight, Width - 4, HalfHeight);
            if (orientation == TileBitmap.LineOrientation.Vertical || orientation == TileBitmap.LineOrientation.Both) DrawLine(HalfWidth, 3, HalfWidth, Height - 4);
        }

        /** <summary>Write the internal image buffer out to a file.</summary>
         */
        public bool SaveToFile(string path) {
            bool result = false;

            try {
                // Creating or truncating the file first checks that the path is usable.
                // ArgumentException, PathTooLongException and NotSupportedException give false,
                // while other exceptions, such as a missing directory or denied access, reach the
                // caller.
                FileInfo fileInfo = new FileInfo(path);
                fileInfo.Create().Dispose();
                result = true;
            } catch (System.ArgumentException) {
            } catch (PathTooLongException) {
            } catch (NotSupportedException) {
            }

            if (result) {
                lock (drawLock) {
                    // The draw lock keeps other drawing from changing pixels while the save runs.
                    bitmap.Save(path);
                }
            }

            return result;
        }

        /**
         * <summary>Package up all the image data such that a lower layer can copy it into USBTiles proper.</summary>
         */
        public TileBitmap.TileBitmapData GetBitmapData() {
            lock (drawLock) {
                // Reads the pixels in the bitmap's own format, which the constructor set to 32-bit
                // ARGB.
                BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
                int stride = bitmapData.Stride;
                // A negative stride means the rows run bottom-up; that layout is not handled and
                // null is returned.
                if (stride < 0) return null;
                IntPtr ptr = bitmapData.Scan0;
                // The copy includes any row padding, so its length is stride times height, which
                // is the size TileBitmapData checks.
                int bytes = stride * bitmap.Height;
                byte[] rgbValues = new byte[bytes];
                Marshal.Copy(ptr, rgbValues, 0, bytes);
                bitmap.UnlockBits(bitmapData);
                return new TileBitmap.TileBitmapData(rgbValues, bitmap.Width, bitmap.Height, bitmapData.Stride);
            }
        }

        /**
        * <summary>Convert dark and light pixels in a bitmap to LED bytes, eight vertically stacked pixels per byte.</summary>
        */
        public static byte[] ToLedBytes(TileBitmap.TileBitmapData data) {
            // Byte k of column x holds rows 8k to 8k + 7 of that column, with the top row in bit
            // 0, and the bytes are ordered one row group after another, Width bytes per group.
            // Example: in a tile 64 pixels wide, pixel (5, 10) is bit 2 of byte 5 + 64 = 69.
            var tileCellWidth = data.Width;
            var tileCellHeight = data.Height;
            // Rows of a last group shorter than eight are read but never stored, so heights need
            // to be multiples of eight for every row to reach the LEDs.
            byte[] ledData = new byte[tileCellWidth * tileCellHeight / 8];

            for (int x = 0; x < data.Width; x++) {
                var ascanCount = 0;
                byte bitOfInterest = 0x01;
                byte patternByte = 0x00;
                // There are four bytes per pixel; pixelIndex then moves down one row per iteration
                // by adding the stride.
                var pixelIndex = x * 4;
                var ledIndex = x;
                for (int y = 0; y < data.Height; y++) {
                    // Offsets 2, 1 and 0 are red, green and blue; the weights 0.3, 0.59 and 0.11
                    // give luminance, and anything darker than 127 lights the LED. Black gives 0
                    // and sets the bit, while white gives 255 and leaves it clear.
                    var grayscaleColor = (byte)(data.BitmapData[pixelIndex + 2] * 0.3 + data.BitmapData[pixelIndex + 1] * 0.59 + data.BitmapData[pixelIndex] * 0.11);
                    if (grayscaleColor < 127) patternByte |= bitOfInterest;

                    if (++ascanCount == 8) {
                        ledData[ledIndex] = patternByte;
                        patternByte = 0x00;
                        ascanCount = 0;
                        bitOfInterest = 0x01;           // position of the next led in this group
                        ledIndex += data.Width;                      // jump to the next group of leds
                    } else {
                        bitOfInterest <<= 1;
                    }
                    pixelIndex += data.Stride;
                }
            }

            return ledData;
        }



        static void TrimWord(string word) {
            word = word.Trim();
        }

        /// <summary>
        /// Filters line heights so that zero-height lines get no spacing.
        /// </summary>
        static bool IsPositive(int value) {
            return value > 0;
        }



        /// <summary>
        /// Keys are used as case-insensitive regular expressions, and values are upper-cased before
        /// replacement; a key also matches inside longer words, so CHANNELS becomes CHANS.
        /// </summary>
        class Abbreviations {
            public static readonly Dictionary<string, string> Map = new Dictionary<string, string> {
                { "auxiliaries", "auxes" }, { "auxiliary", "aux" }, { "blacklight", "bl" }, { "channel", "chan" }, { "compressor", "comp" },
                { "divergence", "div" }, { "expander", "exp" }, { "filter", "filt" }, { "frequency", "freq" }, { "high pass", "hp" },
                { "low pass", "lp" }, { "master", "mast" }, { "mute group", "mg" }, { "output", "out" }, { "polarity", "pol" }, { "record", "rec" },
                { "release", "rel" }, { "return", "ret" }, { "sample", "samp" }, { "stereo", "st" }, { "talkback", "tb" }, { "width", "wid" }
            };
        }



        /// <summary>
        /// Holds raw pixel bytes with the size and stride needed to find pixel (x, y) at offset y *
        /// Stride + x * 4; the properties cannot be reassigned from outside.
        /// </summary>
        public class TileBitmapData {
            byte[] bitmapData;
            int width;
            int height;
            int stride;

            public TileBitmapData(byte[] bitmapData, int width, int height, int stride) {
                this.BitmapData = bitmapData;
                this.Width = width;
                this.Height = height;
                this.Stride = stride;
                // A null buffer is accepted without the length check.
                if (this.BitmapData != null && this.BitmapData.Length != this.Height * this.Stride) {
                    throw new System.ArgumentException("TileBitmapData() data length and bitmap size mismatch.");
                }
            }

            public byte[] BitmapData {
                get { return bitmapData; }
                private set { bitmapData = value; }
            }

            public int Width {
                get { return width; }
                private set { width = value; }
            }

            public int Height {
                get { return height; }
                private set { height = value; }
            }

            public int Stride {
                get { return stride; }
                private set { stride = value; }
            }
        }



        /// <summary>
        /// Working state for one DrawText call: the font being tried and, once one fits, the
        /// measured size of each line and of the whole block.
        /// </summary>
        sealed class TextLayout {
            public ProjectTableServerLayout.ControlOptionsServerLayout CurrentFont;
            public FileInfoServerLayout FontInfo;
            public List<int> LineWidths;
            public List<int> LineHeights;
            public int Width;
            public int Height;

            /// <summary>
            /// Width becomes the widest line and Height the sum of the line heights; spacing
            /// between lines is added separately in DrawText.
            /// </summary>
            public void AddLine(string line) {
                int w, h;
                ProjectTableServerLayout.DisableWindow(line, this.CurrentFont, out w, out h);
                LineWidths.Add(w);
                LineHeights.Add(h);
                Width = Math.Max(Width, w);
                Height += h;
            }

            /// <summary>
            /// The argument is ignored: every line counted gets the same spacing, so FontInfo must
            /// be set before this runs.
            /// </summary>
            public int LineSpacing(int lineHeight) {
                return FontInfo.GenerateDockingPane;
            }
        }



        /// <summary>
        /// Parallel lists of widths and heights for the words of one pass, kept in the same order
        /// as the word list and removed from the front with it.
        /// </summary>
        sealed class WordMeasure {
            public TextLayout Layout;
            public List<int> WordWidths;
            public List<int> WordHeights;

            public void AddWord(string word) {
                int w, h;
                ProjectTableServerLayout.DisableWindow(word, this.Layout.CurrentFont, out w, out h);
                WordWidths.Add(w);
                WordHeights.Add(h);
            }
        }

        /// <summary>
        /// Selects which centre lines DrawDividers draws.
        /// </summary>
        public enum LineOrientation {
            Horizontal,
            Vertical,
            Both,
        }
    }
}
