/*
 * Draws onto an off-screen 32-bit GDI+ bitmap that stands for a one-bit tile display, where black
 * is a lit pixel and white an unlit one. Drawing calls pass straight to one Graphics object tied
 * to the bitmap, and every call that touches it takes a single static lock, so all instances in
 * the process draw one at a time. Bars are built from outline and fill rectangles. Text is laid
 * out word by word into lines, stepping down through the flagged font sizes and then shortening
 * the text until it fits. The pixels can then be copied out with CopyToSystemMemory and packed by
 * RenderColourBitmapDataToLcdBuffer into a buffer of one bit per pixel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;

using PRIRORA.UtilsLib.Strings;
using PRIRORA.UtilsLib;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

namespace PRIRORA.USBTiles
{
    /// <summary>
    /// Owns a bitmap and the Graphics that paints into it; call Dispose to release both.
    /// </summary>
    public class TileBitmap : IDisposable
    {

        // PixelFormat.Format1bppIndexed with the palette of Color.FromArgb(unchecked((int)0xff000000)) (0 on) and Color.FromArgb(unchecked((int)0xffffffff)) (1 off)
        // gets files saved with this mapping, which is backwards to what is required here i.e. 0 off and 1 on
        // GDI+ doesn't work with PixelFormat.Format1bppIndexed
        public const PixelFormat BitmapPixelFormat = PixelFormat.Format32bppArgb;
        /// <summary>
        /// RenderColourBitmapDataToLcdBuffer treats any pixel whose luma is below 127 as lit, so
        /// black (luma 0) becomes a set bit and white (luma 255) a clear bit.
        /// </summary>
        public static readonly Color PixelOn = Color.Black, PixelOff = Color.White;
        /// <summary>
        /// These brushes and pens are static and shared by every instance, and Dispose(bool) does
        /// not release them.
        /// </summary>
        public static readonly Brush OnBrush = new SolidBrush(PixelOn);
        public static readonly Brush OffBrush = new SolidBrush(PixelOff);
        public static readonly Pen OnPen = new Pen(OnBrush, 1);
        public static readonly Pen OffPen = new Pen(OffBrush, 1);

        /// <summary>
        /// Fixed at construction and used as the bitmap size, so every geometry helper below
        /// derives from these two values.
        /// </summary>
        public readonly int Width, Height;

        /// <summary>
        /// Loaded once when the type is first used, from a folder relative to the process working
        /// directory; if the file cannot be opened, the Bitmap constructor throws and the type
        /// fails to initialise.
        /// </summary>
        public static readonly Bitmap HatchingBitmap = new Bitmap(System.IO.Path.Combine("UsbTileImages", "Hatching-Bitmap.bmp"));
        public static readonly Bitmap PadlockBitmap = new Bitmap(System.IO.Path.Combine("UsbTileImages", "Padlock-Bitmap.bmp"));

        /// <summary>
        /// Owned by this instance and the only target of painter.
        /// </summary>
        private readonly Bitmap bitmap;
        private readonly Graphics painter;
        /// <summary>
        /// Spaces, tabs and line breaks all split words in DrawString; runs of them become one
        /// break because empty entries are dropped.
        /// </summary>
        private readonly char[] wordSeparators = { ' ', '\r', '\n', '\t' };

        /// <summary>
        /// The shifts divide by two and round down, e.g. Width 72 gives HalfWidth 36,
        /// OneQuarterWidth 18 and ThreeQuarterWidth 54.
        /// </summary>
        public int HalfWidth { get { return Width >> 1; } }
        public int HalfHeight { get { return Height >> 1; } }
        public int OneQuarterWidth { get { return HalfWidth >> 1; } }
        public int ThreeQuarterWidth { get { return HalfWidth + OneQuarterWidth; } }
        public int OneQuarterHeight { get { return HalfHeight >> 1; } }
        public int ThreeQuarterHeight { get { return HalfHeight + OneQuarterHeight; } }
        /// <summary>
        /// Rounds down before doubling, so Height 40 gives OneThirdHeight 13 and TwoThirdsHeight
        /// 26, not 27.
        /// </summary>
        public int OneThirdHeight { get { return Height / 3; } }
        public int TwoThirdsHeight { get { return OneThirdHeight << 1; } }

        // Multi-thread syncing object
        private static readonly object syncObject = new object();


        public TileBitmap(int width, int height)
        {
            Width = width;
            Height = height;
            // Same format as BitmapPixelFormat; CopyToSystemMemory and
            // RenderColourBitmapDataToLcdBuffer assume four bytes per pixel.
            bitmap = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
            painter = Graphics.FromImage(bitmap);
            // With smoothing off, lines and rectangles keep hard pixel edges instead of grey
            // anti-aliased ones that the luma threshold would turn on or off unpredictably.
            painter.SmoothingMode = SmoothingMode.None;
            // A new bitmap starts with every pixel unlit.
            ClearScreen();
        }

        public int BufferSize
        {
            // Bytes needed at one bit per pixel, e.g. 128 x 64 pixels gives 1024 bytes; integer
            // division drops any remainder.
            get { return Width * Height / 8; }
        }

        public void ClearScreen()
        {
            // The lock is static, so it orders drawing across all instances, not just this one;
            // Graphics objects are not safe for use from several threads at once.
            lock (syncObject)
            {
                painter.Clear(PixelOff); // White
            }
        }

        public void ClearArea(int x, int y, int width, int height)
        {
            lock (syncObject)
            {
                painter.FillRectangle(OffBrush, x, y, width, height); // White
            }
        }

        public void FillRectangle(Brush brush, int x, int y, int width, int height)
        {
            lock (syncObject)
            {
                painter.FillRectangle(brush, x, y, width, height);
            }
        }

        public void DrawRectangle(Pen brush, int x, int y, int width, int height)
        {
            lock (syncObject)
            {
                painter.DrawRectangle(brush, x, y, width, height);
            }
        }

        public void DrawImage(Bitmap bitmap, int x, int y)
        {
            lock (syncObject)
            {
                // A null image is ignored; this parameter hides the bitmap field.
                if (bitmap != null)
                    painter.DrawImage(bitmap, x, y);
            }
        }

        /// <summary>
        /// The two overloads without a pen always draw lit pixels with OnPen.
        /// </summary>
        public void DrawLine(Point a, Point b)
        {
            lock (syncObject)
            {
                painter.DrawLine(OnPen, a, b);
            }
        }

        public void DrawLine(int x1, int y1, int x2, int y2)
        {
            lock (syncObject)
            {
                painter.DrawLine(OnPen, x1, y1, x2, y2);
            }
        }

        public void DrawLine(Pen pen, Point a, Point b)
        {
            lock (syncObject)
            {
                painter.DrawLine(pen, a, b);
            }
        }

        public void DrawLine(Pen pen, int x1, int y1, int x2, int y2)
        {
            lock (syncObject)
            {
                painter.DrawLine(pen, x1, y1, x2, y2);
            }
        }

        public void DrawPoint(Brush brush, int x, int y)
        {
            // A 1 x 1 fill is the way one pixel is set through Graphics here.
            FillRectangle(brush, x, y, 1, 1);
        }

        private void DrawOutline(int x, int y, int width, int height)
        {
            // GDI+ DrawRectangle paints width + 1 by height + 1 pixels, so one is taken off each
            // size to make the outline cover exactly width x height, e.g. width 10 from x covers x
            // to x + 9.
            DrawRectangle(OnPen, x, y, width - 1, height - 1);
        }

        private void DrawOutlineWithNominalTicks(int nominalValue, int x, int y, int width, int height)
        {
            // Tick pixels go on the first and last rows of the area at x + nominalValue, and the
            // outline is shrunk by one row top and bottom, so the ticks stick out one pixel above
            // and below the box.
            var span = x + nominalValue;
            DrawPoint(OnBrush, span, y);
            DrawPoint(OnBrush, span, y - 1 + height);
            DrawOutline(x, y + 1, width, height - 2);
        }

        /// <summary>
        /// Inside a one-pixel border, the first value columns are lit and the rest cleared, so
        /// value runs from 0 to width - 2; e.g. width 20 and value 5 lights x + 1 to x + 5 and
        /// clears 13 columns from x + 6 to x + 18.
        /// </summary>
        public void DrawGainBar(int value, int x, int y, int width, int height)
        {
            DrawOutline(x, y, width, height); // outline
            FillRectangle(OnBrush, x + 1, y + 1, value, height - 2);
            FillRectangle(OffBrush, x + 1 + value, y + 1, width - value - 2, height - 2);
        }

        public void DrawGainBar(int value, int? nominalValue, int x, int y, int width, int height)
        {
            if (nominalValue != null)
            {
                // The tick outline spans y + 1 to y + height - 2, so the fill starts at y + 2 with
                // height - 4 rows to stay inside it.
                DrawOutlineWithNominalTicks(nominalValue.Value, x, y, width, height); // outline with nominal value ticks
                FillRectangle(OnBrush, x + 1, y + 2, value, height - 4);
                FillRectangle(OffBrush, x + 1 + value, y + 2, width - value - 2, height - 4);
            }
            else
            {
                // Without ticks the same one-row shrink is applied, so a bar takes the same rows
                // whether or not it has a nominal value.
                DrawGainBar(value, x, y + 1, width, height - 2);
            }
        }

        public void DrawPannerBar(int value, int? nominalValue, int x, int y, int width, int height)
        {
            if (nominalValue != null)
                DrawOutlineWithNominalTicks(nominalValue.Value, x, y, width, height); // outline with nominal value ticks
            else
                DrawOutline(x, y, width, height); // outline
            // The marker is three columns wide, centred on x + value, covering x + value - 1 to x
            // + value + 1; the rest of the interior is not repainted here.
            FillRectangle(OnBrush, x + value - 1, y + 2, 3, height - 4);
        }


        public void DrawPannerWidthBar(int value, bool isInverted, int x, int y, int width, int height)
        {
            // The local names are swapped against their use: when not inverted the interior is
            // filled white and the centre block black, and when inverted the centre block is white
            // on black.
            Brush offBrush = isInverted ? OffBrush : OnBrush;
            Brush onBrush = isInverted ? OnBrush : OffBrush;
            // A value of zero or less is raised to one so the centre block always shows.
            if (value <= 0)
                value = 1;
            // The block starts at x + halfGapWidth, e.g. width 20 and value 6 give halfGapWidth 7,
            // a block over x + 7 to x + 12, and six cleared columns on each side inside the
            // outline.
            int halfGapWidth = (width - value) / 2;
            int barY = y + 1;
            int barHeight = height - 2;
            DrawOutline(x, y, width, height); // outline
            FillRectangle(onBrush, x + 1, barY, width - 2, barHeight);
            FillRectangle(offBrush, x + 1 + halfGapWidth - 1, barY, value, barHeight);
        }

        // Draw a horizontal bar containing vertical sections indicating the state of a number of individual segments
        // require an odd number of segments if placing a centre flag
        public bool DrawIndividualSegmentsBar(IReadOnlyList<bool> segmentStates, bool centreFlagState, int x, int y, int width, int height)
        {
            // Can only draw a centre flag with an odd number of segments
            PriroraAssert.Assert(!centreFlagState || (segmentStates.Count % 2) != 0, "Can't place centre flag with an even number of segments");

            // Returns false when the bar is too narrow to give every segment at least one column;
            // nothing is drawn in that case.
            bool barOk = true;
            var segmentCount = segmentStates.Count;
            // Integer division: any columns left over are not given to segments and are split
            // around the bar by the centring below.
            var segmentWidth = (width - 2) / segmentCount;
            var segmentHeight = height - 2;
            if (segmentWidth == 0)
            {
                // Skip drawing as drawing an empty bar results in too small a width to see anything with the
                // {borderWidth(1) segment1 ... segmentn borderWidth(1)}
                barOk = false;
                PriroraAssert.Assert(false, $"{nameof(DrawIndividualSegmentsBar)} bar width {width} too narrow for {segmentCount} segments.");
            }
            else
            {
                // Segments plus a one-pixel border on each side, e.g. width 33 and 4 segments give
                // segmentWidth 7, barWidth 30 and barX = x + 1.
                var barWidth = segmentWidth * segmentCount + 2;
                // The bar is centred within width, offset from x.
                var barX = x + (width - barWidth) / 2;
                var segmentX = barX + 1;
                DrawOutline(barX, y, barWidth, height);
                for (var segmentIdx = 0; segmentIdx < segmentCount; segmentIdx++)
                {
                    // Segments that are off are not filled, so they keep whatever pixels were
                    // already there.
                    bool isOn = segmentStates[segmentIdx];
                    if (isOn)
                        FillRectangle(OnBrush, segmentX + segmentWidth * segmentIdx, y + 1, segmentWidth, segmentHeight);
                    // The centre flag fills the lower half of the middle segment, e.g. index 2 of
                    // 5, in the colour opposite to that segment's state, so it shows whether the
                    // segment is lit or not.
                    if (centreFlagState && (segmentIdx == (segmentCount - 1) / 2))
                        FillRectangle(isOn ? OffBrush : OnBrush, segmentX + segmentWidth * segmentIdx, y + 1 + segmentHeight / 2, segmentWidth, segmentHeight / 2);
                }
            }
            return barOk;
        }

        /// <summary>
        /// Draws across the whole bitmap, centred both ways, with shortening allowed; note that
        /// toUpper comes before font here but after it in the full overload.
        /// </summary>
        public bool DrawString(string displayString, bool toUpper = true, TileBitmapDisplayFonts.FontList font = TileBitmapDisplayFonts.FontList.Medium)
        {
            return DrawString(displayString, 0, 0, Width, Height, font, toUpper, StringAlignment.Center,
                StringAlignment.Center, true);
        }

        /// <summary>
        /// Keeps the last numEndCharsToKeep characters whole at the right edge and fits the rest of
        /// the string into the space left on the left, so a suffix such as a number stays readable;
        /// numEndCharsToKeep must not exceed the string length or Substring throws.
        /// </summary>
        public bool DrawStringWithFixedEndChars(string displayString, int numEndCharsToKeep, int x, int y, int maxWidth, int maxHeight, TileBitmapDisplayFonts.FontList font = TileBitmapDisplayFonts.FontList.Medium, bool toUpper = true, bool invertColour = false)
        {
            // Extract from the string the characters in the middle that have to go
            var ok = false;
            string unfixedString;
            int unfixedMaxWidth;
            StringAlignment alignment;
            int fitWidth, fitHeight;
            // Measures the whole string once to decide whether any splitting is needed.
            TileBitmapDisplayFonts.CalcStringDimensions(displayString, font, out fitWidth, out fitHeight);

            // If entire string fits on display
            if (numEndCharsToKeep == 0 || fitWidth <= maxWidth)
            {
                // Either no end characters are to be kept or everything fits, so the whole string
                // is drawn centred in the full width.
                unfixedString = displayString;
                unfixedMaxWidth = maxWidth;
                alignment = StringAlignment.Center;
                ok = true;
            }
            else
            {
                // Lay-out fixed at the right end of the display
                var unfixedLength = displayString.Length - numEndCharsToKeep;
                var fixedString = displayString.Substring(unfixedLength);
                // fitWidth is reused and now holds the width of just the kept end characters.
                TileBitmapDisplayFonts.CalcStringDimensions(fixedString, font, out fitWidth, out fitHeight);
                // Too big to fit
                if (fitWidth > maxWidth)
                    return false;
                // The kept part takes exactly its own width at the right, e.g. maxWidth 60 and a
                // kept part 14 wide leave 46 columns from x for the rest.
                unfixedMaxWidth = maxWidth - fitWidth;
                unfixedString = displayString.Substring(0, unfixedLength);
                // The remaining part is left-aligned so it sits against the kept part rather than
                // floating in the middle of its space.
                alignment = StringAlignment.Near;
                // The kept part is drawn first, and the result is combined with the second draw so
                // that a failure in either gives false.
                ok = DrawString(fixedString, x + unfixedMaxWidth, y, fitWidth, maxHeight, font, false, StringAlignment.Center, StringAlignment.Center, true, invertColour);
            }

            // Now lay-out unfixed string portion
            ok &= DrawString(unfixedString, x, y, unfixedMaxWidth, maxHeight, font, false, alignment, StringAlignment.Center, true, invertColour);

            return ok;
        }

        // Simple method to just place a string centred in an area using the largest font that will fit in the area
        // Returns at the first position where the string will fit - no attempt at optimising the greatest number of characters on the screen at a larger height
        // The left and right side bearing is truncated, the top and bottom space remains as given
        public bool DrawString(string displayString, int x, int y, int maxWidth, int maxHeight, TileBitmapDisplayFonts.FontList fonts, bool toUpper = true, StringAlignment alignment = StringAlignment.Center, StringAlignment verticalAlignment = StringAlignment.Center, bool allowTruncation = true, bool invertColour = false, bool tightClearArea = false)
        {
            // Starts as the set of allowed font flags and is then narrowed to the single font
            // currently being tried.
            var fontList = fonts;

            // Background colour for the area: white normally, black when the text is inverted.
            Brush invertedBrush = invertColour ? OnBrush : OffBrush; // White

            // Without tightClearArea the whole box is cleared before anything else, so it is blank
            // even when this method returns false.
            if (!tightClearArea)
                FillRectangle(invertedBrush, x, y, maxWidth, maxHeight);

            // Returns false for a null string or when no fonts are allowed, after any clearing
            // above.
            if (displayString == null || fonts == TileBitmapDisplayFonts.FontList.None)
                return false;

            // Remove leading and trailing spaces
            displayString = displayString.Trim();

            // Empty displayString but non-null
            if (displayString == String.Empty)
                return true;

            // Uppercasing is done before measuring, so the widths match the glyphs drawn.
            if (toUpper)
                displayString = displayString.ToUpper();

            // Layout tries the largest allowed font first and returns at the first size where
            // everything fits.
            fontList = GetLargestSupportedFont(fonts);
            // Get the smallest supported font
            var smallestSupportedValue = GetSmallestSupportedFont(fonts);
            // Iterate through fonts until they don't fit any more
            var stringsFound = new List<string>();
            var success = false;
            // The outer loop steps through font sizes; the inner loop makes two passes per size,
            // the first keeping short words whole and the second filling each line and splitting
            // the word that overflows.
            do
            {
                // First try without wrapping words part way in the current font size
                // If that fails, truncate words to fill each line
                for (var wrapOncePass = 0; wrapOncePass < 2; wrapOncePass++)
                {
                    // The lists below are used up while lines are built, so each pass splits and
                    // measures the words again.
                    var wrapping = wrapOncePass > 0;
                    stringsFound.Clear();
                    var splitWords = displayString.Split(wordSeparators, StringSplitOptions.RemoveEmptyEntries).ToList();
                    splitWords.ForEach(word => word = word.Trim());
                    var pixelWidths = new List<int>();
                    var pixelHeights = new List<int>();
                    splitWords.ForEach((word) =>
                    {
                        int wordPixelWidth, wordPixelHeight;
                        TileBitmapDisplayFonts.CalcStringDimensions(word, fontList, out wordPixelWidth, out wordPixelHeight);
                        pixelWidths.Add(wordPixelWidth);
                        pixelHeights.Add(wordPixelHeight);
                    });
                    // The gap between two words costs charSpace + the width of a space +
                    // charSpace.
                    var spaceCharPixelWidth = TileBitmapDisplayFonts.GetCharWidth(' ', fontList);
                    var charSpace = TileBitmapDisplayFonts.GetCharSpace(fontList);
                    var lineHeight = TileBitmapDisplayFonts.GetFont(fontList).LineSpace;
                    // The list always holds the line being built as its last entry, so a new empty
                    // string is added each time a line is closed.
                    stringsFound.Add("");
                    var stridx = 0;
                    var availableScreenHeight = maxHeight;
                    // Strings
                    do
                    {
                        var nextLineBoxHeight = 0;
                        var availableLineWidth = maxWidth;
                        var firstWordInLine = true;
                        // Words
                        do
                        {
                            // The first word on a line needs no separator.
                            var spaceToAdd = firstWordInLine ? 0 : charSpace + spaceCharPixelWidth + charSpace;
                            // Index 0 is always the next word still to be placed, and its width
                            // and height lists are kept in step with it.
                            var totalWidth = pixelWidths[0] + spaceToAdd;
                            // Is there space at the end of the line for the word to fit
                            if (totalWidth <= availableLineWidth)
                            {
                                // Yes, so add it and remove it from the list of words to fit, adding in spaces and wrapping to a new line as needed
                                stringsFound[stridx] += (firstWordInLine ? "" : " ") + splitWords[0];
                                availableLineWidth -= totalWidth;
                                nextLineBoxHeight = Math.Max(nextLineBoxHeight, pixelHeights[0]);
                                splitWords.RemoveAt(0);
                                pixelWidths.RemoveAt(0);
                                pixelHeights.RemoveAt(0);
                                firstWordInLine = false;
                            }
                            else
                            {
                                // No, so see if it'll fit on the next line
                                if (totalWidth <= maxWidth && !wrapping)
                                {
                                    // In the first pass a word that fits on an empty line ends the
                                    // current line, so it moves whole to the next line; a word
                                    // wider than maxWidth is split even in this pass.
                                    availableLineWidth = 0;
                                }
                                else if (!firstWordInLine && availableLineWidth <= spaceToAdd)
                                {
                                    // No room left on this line even for the separating space
                                    availableLineWidth = 0;
                                }
                                else
                                {
                                    // so truncate the word we couldn't add visibly as much as possible
                                    if (!firstWordInLine)
                                    {
                                        // Not first word in line - prefix the separating space
                                        availableLineWidth -= charSpace;
                                        // The separator is placed in front of the word so it is
                                        // taken as the word's first character: charSpace is
                                        // charged here and the space's own width in the loop
                                        // below.
                                        splitWords[0] = " " + splitWords[0];
                                    }
                                    var endIndex = 0;
                                    var tallestCharHeight = 0;
                                    // Takes characters while each fits, charging its width plus
                                    // charSpace, e.g. 20 columns left with 5-wide characters and
                                    // charSpace 1 takes three characters, leaving 2.
                                    for (;
                                        (endIndex < splitWords[0].Length) && (availableLineWidth > 0);
                                        endIndex++)
                                    {
                                        int pixelWidth = TileBitmapDisplayFonts.GetCharWidth(splitWords[0][endIndex], fontList);
                                        if (pixelWidth > availableLineWidth)
                                            break;
                                        availableLineWidth -= pixelWidth + charSpace;
                                        tallestCharHeight = Math.Max(tallestCharHeight, TileBitmapDisplayFonts.GetCharHeight(splitWords[0][endIndex], fontList));
                                    }
                                    // The part that fits closes this line and the rest is measured
                                    // again as the next word, to continue on the next line.
                                    stringsFound[stridx] += splitWords[0].Substring(0, endIndex);
                                    nextLineBoxHeight = Math.Max(nextLineBoxHeight, tallestCharHeight);
                                    // Setting the width to zero forces the word loop to end and
                                    // close the line.
                                    availableLineWidth = 0;
                                    splitWords[0] = splitWords[0].Substring(endIndex);
                                    int newPixelWidth, newPixelHeight;
                                    TileBitmapDisplayFonts.CalcStringDimensions(splitWords[0], fontList, out newPixelWidth, out newPixelHeight);
                                    pixelWidths[0] = newPixelWidth;
                                    pixelHeights[0] = newPixelHeight;
                                }
                            }
                        } while ((splitWords.Count > 0) && (availableLineWidth > 0));
                        // Opens the next line.
                        stringsFound.Add("");
                        // Line spacing is charged only between lines, not above the first; e.g.
                        // maxHeight 20, line heights 7 and LineSpace 2 leave 13, then 4, then -5,
                        // so only two lines fit.
                        if (stridx != 0)
                            availableScreenHeight -= lineHeight;
                        stridx += 1;
                        firstWordInLine = true;
                        // Each line costs its tallest word or character.
                        availableScreenHeight -= nextLineBoxHeight;
                    } while ((splitWords.Count > 0) && (availableScreenHeight > 0));
                    // All words placed within the available height
                    success = (splitWords.Count <= 0) && (availableScreenHeight >= 0);
                    // Needs every word placed with no height overrun; otherwise the next pass or a
                    // smaller font is tried.
                    if (success)
                        break;
                }
                // Fell through on last font size
                if (success)
                    break;
                // Drop down to the next lower font size
                fontList = GetNextLowerFont(fontList, fonts);
                // Iterate from the current font down to smallest found
            } while (fontList >= smallestSupportedValue);

            // Nothing found to display in any font, so revert to previously iterated approach
            if (!success)
            {
                // If no font fits, the text is shortened, first by abbreviating words and else by
                // removing vowels, and drawn again from the largest font; the new call uses
                // default vertical alignment and full-area clearing.
                if (allowTruncation && displayString.Length > 1)
                {
                    string trimmedString = displayString;
                    string outputPrunedString;
                    if (StringCompactLibrary.AbbreviateWords(trimmedString, out outputPrunedString))
                        return DrawString(outputPrunedString, x, y, maxWidth, maxHeight, fonts, toUpper, alignment, invertColour: invertColour);
                    trimmedString = StringCompactLibrary.RemoveVowels(displayString, true);
                    if (!String.IsNullOrEmpty(trimmedString))
                        return DrawString(trimmedString, x, y, maxWidth, maxHeight, fonts, toUpper, alignment, invertColour: invertColour);
                }
                return false;
            }
            // fontList now holds the font that fitted, and the lines in stringsFound were built
            // for it.
            var font = TileBitmapDisplayFonts.GetFont(fontList);
            var lineWidths = new List<int>();
            var lineHeights = new List<int>();
            var maxLineWidth = 0;
            var pixelHeight = 0;
            // Each line is measured again to find the block width, the widest line, and its
            // height, the sum of the line heights.
            stringsFound.ForEach((line) =>
            {
                int linePixelWidth, linePixelHeight;
                TileBitmapDisplayFonts.CalcStringDimensions(line, fontList, out linePixelWidth, out linePixelHeight);
                lineWidths.Add(linePixelWidth);
                lineHeights.Add(linePixelHeight);
                maxLineWidth = Math.Max(maxLineWidth, linePixelWidth);
                pixelHeight += linePixelHeight;
            });
            // Add the line spacing before each following non-empty line
            pixelHeight += lineHeights.Skip(1).Where(lineBoxHeight => lineBoxHeight > 0).Sum(lineBoxHeight => font.LineSpace);
            int x0, y0;
            // Places the text block vertically, e.g. maxHeight 20 and a block 16 high give y0 = y
            // + 2 when centred.
            switch (verticalAlignment)
            {
                case StringAlignment.Near:
                    y0 = y;
                    break;
                case StringAlignment.Center:
                    y0 = y + (maxHeight - pixelHeight) / 2;
                    break;
                case StringAlignment.Far:
                    y0 = y + (maxHeight - pixelHeight);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("alignment");
            }

            switch (alignment)
            {
                case StringAlignment.Near:
                    x0 = x;
                    break;
                case StringAlignment.Center:
                    x0 = x + (maxWidth - maxLineWidth) / 2;
                    break;
                case StringAlignment.Far:
                    x0 = (x + maxWidth) - maxLineWidth;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("alignment");
            }

            // Draw an invert area for the string to be drawn into so that different length strings don't pan about the screen if centre or right aligned
            if (tightClearArea)
                FillRectangle(invertedBrush, x0 - 1, y0 - 1, maxLineWidth + 2, pixelHeight + 2);

            // The whole glyph run is drawn under one lock, which also covers the in-place
            // inversion of the shared glyph bitmaps below.
            lock (syncObject)
            {
                foreach (string line in stringsFound)
                {
                    // The width and height lists are used up in the same order as stringsFound, so
                    // entry 0 always belongs to the current line.
                    var lineWidth = lineWidths.First();
                    var lineBoxHeight = lineHeights.First();
                    lineWidths.RemoveAt(0);
                    lineHeights.RemoveAt(0);
                    int linex0;
                    switch (alignment)
                    {
                        case StringAlignment.Near:
                            linex0 = x0;
                            break;
                        case StringAlignment.Center:
                            // Each line is then aligned inside the block, e.g. a 30-wide line in a
                            // 40-wide block starts 5 columns in when centred.
                            linex0 = x0 + (maxLineWidth - lineWidth) / 2;
                            break;
                        case StringAlignment.Far:
                            linex0 = x0 + maxLineWidth - lineWidth;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("alignment");
                    }
                    foreach (char character in line)
                    {
                        // Get the matching dictionary entry for the character, replacing with the replacement character if out of range
                        TileBitmapChar tileBitmapChar = font.Font.TryGetValueOrDefault(character, font.InvalidChar);
                        // Characters with neither a glyph nor a replacement glyph are skipped and
                        // take no space.
                        if (tileBitmapChar != null)
                        {
                            // Glyph bitmaps are shared through the font table and flipped in
                            // place; IsInverted records their current state, so the XOR flips a
                            // glyph only when it differs from the requested colour.
                            if (tileBitmapChar.IsInverted ^ invertColour)
                                tileBitmapChar.InvertBitmap();
                            // Every glyph of a line is drawn from the line's top row y0; the
                            // cursor then moves by the glyph width plus the font's character gap.
                            painter.DrawImage(tileBitmapChar.Bitmap, linex0, y0);
                            linex0 += tileBitmapChar.Width + font.CharSpace;
                        }
                    }
                    // Moves to the next line by its box height plus the font's line spacing,
                    // matching the total height used for vertical placement.
                    y0 += lineBoxHeight + font.LineSpace;
                }
            }
            return true;
        }

        public void SplitScreen(Segments segments)
        {
            // Lines end 3 pixels short of each edge: from 3 to Width - 4 leaves columns 0 to 2 and
            // Width - 3 to Width - 1 blank.
            if ((segments == Segments.TwoHorizontal) || (segments == Segments.Quadrants))
                DrawLine(3, HalfHeight, Width - 4, HalfHeight);
            if ((segments == Segments.TwoVertical) || (segments == Segments.Quadrants))
                DrawLine(HalfWidth, 3, HalfWidth, Height - 4);
        }

        // Returns the next smaller font among the supported fonts, or None if there is none
        private static TileBitmapDisplayFonts.FontList GetNextLowerFont(TileBitmapDisplayFonts.FontList font, TileBitmapDisplayFonts.FontList fonts)
        {
            // Font values are treated as single bits ordered by size, so shifting right gives the
            // next smaller size; shifting continues past sizes not in fonts until one is found or
            // the value reaches zero.
            if ((int)font <= 1)
                return TileBitmapDisplayFonts.FontList.None;
            var lowerFont = (TileBitmapDisplayFonts.FontList)((int)font >> 1);
            while (!fonts.HasFlag(lowerFont) && lowerFont > 0)
                lowerFont = (TileBitmapDisplayFonts.FontList)((int)lowerFont >> 1);
            return lowerFont;
        }

        private static TileBitmapDisplayFonts.FontList GetLargestSupportedFont(TileBitmapDisplayFonts.FontList font)
        {
            // Searches down from LargeBold for the first size present in the flags.
            var fontIterator = TileBitmapDisplayFonts.FontList.LargeBold;
            while (!((Enum)font).HasFlag((Enum)fontIterator))
            {
                fontIterator = (TileBitmapDisplayFonts.FontList)((int)fontIterator >> 1);
            }
            return fontIterator;
        }

        private static TileBitmapDisplayFonts.FontList GetSmallestSupportedFont(TileBitmapDisplayFonts.FontList fonts)
        {
            // Searches up from Small for the first size present; DrawString stops stepping down
            // once the next size falls below this.
            var smallestSupportedValue = TileBitmapDisplayFonts.FontList.Small;
            while (!fonts.HasFlag(smallestSupportedValue))
                smallestSupportedValue = (TileBitmapDisplayFonts.FontList) ((int) smallestSupportedValue << 1);
            return smallestSupportedValue;
        }

        /// <summary>
        /// Returns false for a path the file system rejects; any other I/O exception, such as
        /// denied access, reaches the caller.
        /// </summary>
        public bool Save(string filename)
        {
            bool ok = false;
            // The Bitmap.Save() method doesn't do the same validation tests as the FileInfo.Create() method so we have to catch exceptions
            try
            {
                // Creating and closing the file checks the path first, because Bitmap.Save does
                // not report these path errors the same way; an existing file is truncated to
                // empty by this step.
                new System.IO.FileInfo(filename).Create().Dispose();
                ok = true;
            }
            catch (ArgumentException)
            { }
            catch (System.IO.PathTooLongException)
            { }
            catch (NotSupportedException)
            { }

            if (ok)
            {
                lock (syncObject)
                {
                    bitmap.Save(filename);
                }
            }

            return ok;
        }

        // Use this to create an image that can be displayed using the Data property of ColourBitmapPanelControl
        public class ColourBitmapData
        {
            /// <summary>
            /// The data length must equal Height * Stride, or an ArgumentException is thrown; null
            /// data is accepted without the check.
            /// </summary>
            public ColourBitmapData(byte[] bitmapData, int width, int height, int stride)
            {
                BitmapData = bitmapData;
                Width = width;
                Height = height;
                Stride = stride;
                if (BitmapData != null && BitmapData.Length != Height * Stride)
                    throw new ArgumentException("TileBitmapData() data length and bitmap size mismatch.");
            }

            // 32bpp byte array containing the bitmap image, where each pixel is 4 bytes with each byte representing the red, green, blue content and alpha blending when used in the bitmap constructor, and Stride * Height bytes in size
            public byte[] BitmapData { get; }
            /// <summary>
            /// Width and height in pixels, which RenderColourBitmapDataToLcdBuffer uses for the
            /// size of its buffer.
            /// </summary>
            public int Width { get; }
            public int Height { get; }
            // The number of bytes to the next row of bitmap data, which on 32bpp is Width * 4 rounded up to the next 4-byte boundary
            public int Stride { get; }
        }

        /// <summary>
        /// Copies the bitmap's pixel rows into a managed array so they can be read after the lock
        /// is released; bitmaps stored bottom-up (negative stride) give null.
        /// </summary>
        public ColourBitmapData CopyToSystemMemory()
        {
            lock (syncObject)
            {
                BitmapData bitmapDataMarshall = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                    ImageLockMode.ReadOnly, bitmap.PixelFormat);
                var bitmapStride = bitmapDataMarshall.Stride;
                if (bitmapStride < 0)
                    return null;

                var bitmapDataPointer = bitmapDataMarshall.Scan0;
                var bitmapDataSize = bitmapStride * bitmap.Height;
                var bitmapData = new byte[bitmapDataSize];
                Marshal.Copy(bitmapDataPointer, bitmapData, 0, bitmapDataSize);
                bitmap.UnlockBits(bitmapDataMarshall);
                // The stride from the locked bitmap is kept so that readers step row by row with
                // any padding included.
                return new ColourBitmapData(bitmapData, bitmap.Width, bitmap.Height, bitmapDataMarshall.Stride);
            }
        }

        /// <summary>
        /// Packs pixels into bytes of eight vertical pixels, the top one in bit 0; the byte for
        /// column c in group of rows p is at p * Width + c, e.g. with Width 128 pixel (5, 10) goes
        /// to byte 133, bit 2.
        /// </summary>
        public static byte[] RenderColourBitmapDataToLcdBuffer(ColourBitmapData colourBitmapData)
        {
            var lcdBuffer = new byte[colourBitmapData.Width * colourBitmapData.Height / 8];
            for (int lcdOffset = 0; lcdOffset < colourBitmapData.Width; lcdOffset++)
            {
                int bitPos = 0;
                byte bit = 0x01;
                byte octet = 0;
                // Each pixel is four bytes, starting in the first row at this column.
                int colourDataOffset = lcdOffset * 4;
                int lcdIndex = lcdOffset;
                for (int bitmapRow = 0; bitmapRow < colourBitmapData.Height; bitmapRow++)
                {
                    // Black&White:Luma = 0.3R + 0.59G + 0.11B
                    bool isColourPixelOn = (int)(colourBitmapData.BitmapData[colourDataOffset + 2] * 0.30 +
                        colourBitmapData.BitmapData[colourDataOffset + 1] * 0.59 +
                        colourBitmapData.BitmapData[colourDataOffset + 0] * 0.11) < 127;
                    if (isColourPixelOn)
                        octet |= bit;
                    if (++bitPos == 8)
                    {
                        lcdBuffer[lcdIndex] = octet;
                        octet = 0;
                        bitPos = 0;
                        bit = 0x01;
                        // The next group of eight rows for this column is one full row of bytes
                        // further on.
                        lcdIndex += colourBitmapData.Width;
                    }
                    else
                    {
                        bit <<= 1;
                    }
                    // Stride steps down one pixel row, including any padding at the end of each
                    // row.
                    colourDataOffset += colourBitmapData.Stride;
                }
            }
            return lcdBuffer;
        }

        /// <summary>
        /// Only the bitmap and painter are released; there is no finaliser, so a false argument
        /// releases nothing.
        /// </summary>
        protected virtual void Dispose(bool canDisposeManagedResources)
        {
            if (canDisposeManagedResources)
            {
                painter.Dispose();
                bitmap.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// For SplitScreen, TwoHorizontal draws a horizontal line across the middle (top and bottom
        /// halves), TwoVertical a vertical line (left and right halves), and Quadrants both.
        /// </summary>
        public enum Segments
        {
            TwoHorizontal, // horizontal left | right
            TwoVertical, // vertical top \ bottom
            Quadrants // both Horizontal and Vertical => 4 quadrants
        };
    }
}
