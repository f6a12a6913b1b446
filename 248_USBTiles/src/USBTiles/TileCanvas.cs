/*
 * Draws shapes, lines, images and text onto a 48 by 32 ARGB bitmap with GDI+, then turns that
 * bitmap into a monochrome buffer that holds eight vertical pixels per byte. Every direct GDI+
 * call runs under one static lock, so drawing on any canvas waits for drawing on every other. Text
 * drawing tries each allowed font from the largest down. For each font it first wraps whole words
 * and then lets words split across lines. If nothing fits, it retries with abbreviated or
 * shortened text. Reading Pixels and calling SaveBitmap both rebuild the buffer from the current
 * bitmap first.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

/// <summary>
/// Contains methods that create <see cref="Bitmap"/>objects containing details of screen displays.
/// </summary>
namespace USBTiles
{
	/// <summary>
	/// Provides details of a tile's display pixel buffer.
	/// </summary>
	public class TileCanvas
	{
        public const PixelFormat TilePixelFormat = PixelFormat.Format32bppArgb;
        public const int TileWidth = 48, TileHeight = 32;
		public const int HalfWidth = TileWidth / 2, HalfHeight = TileHeight / 2;
        public const int QuarterWidth = TileWidth / 4, ThreeQuarterWidth = 3 * QuarterWidth;
        /// <summary>
        /// BufferLength is one bit per pixel: 48 * 32 / 8 = 192 bytes, laid out as four bands of
        /// eight rows with 48 bytes each.
        /// </summary>
        public const int BitsPerByte = 8, LargeOffset = 24, SmallOffset = 10, MediumOffset = 20, BufferLength = TileWidth * TileHeight / BitsPerByte;
		private readonly byte[] pixelBuffer; // Stores pixel buffer as a linear array, eight vertical pixels per byte.
		private readonly Bitmap bitmap;
		private readonly Graphics graphics;
        public static readonly Color BlackColor = Color.Black, WhiteColor = Color.White;
        public static readonly Brush BlackBrush = new SolidBrush(BlackColor), WhiteBrush = new SolidBrush(WhiteColor);
        /// <summary>
        /// This refers to the static BlackPen. Static fields are set before any instance exists, so
        /// this is a black pen one pixel wide.
        /// </summary>
        private readonly Pen linePen = BlackPen;
		public static readonly Pen BlackPen = new Pen(BlackBrush, 1), WhitePen = new Pen(WhiteBrush, 1);
        /// <summary>
        /// The image is loaded from a path relative to the working directory when the class is
        /// first used. A missing file makes the type initializer throw.
        /// </summary>
        public static readonly Bitmap HatchingBitmap = new Bitmap("UsbTileImages\\Hatching-Bitmap.bmp");
		/// <summary>
		/// The lock is static, so it is shared by all canvases. Monitor locks are reentrant, which
		/// lets SaveBitmap hold it while UpdateBuffer takes it again.
		/// </summary>
		private static readonly object drawLock = new object();
        /// <summary>
        /// Specifies <see cref="Char"/>s that
        /// delimit words in drawn text.
        /// </summary>
		private readonly char[] delimiters = new char[] { ' ', '\r', '\n', '\t' };
        public TileCanvas() : base()
        {
            pixelBuffer = new byte[BufferLength];
            bitmap = new Bitmap(TileWidth, TileHeight, TilePixelFormat);
            graphics = Graphics.FromImage(bitmap);
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
            // A new canvas starts all white, so the buffer reads as all zero bits until something
            // dark is drawn.
            Clear();
        }
        ~TileCanvas()
        {
            if (graphics != null) graphics.Dispose();
            if (bitmap != null) bitmap.Dispose();
        }
		/// <summary>
		/// The buffer is rebuilt from the bitmap on every read. The same array instance is returned
		/// each time, so a caller's reference changes on the next read.
		/// </summary>
		public byte[] Pixels { get { UpdateBuffer(); return pixelBuffer; } }
        /// <summary>
        /// White is the background and reads as 0 bits in the buffer. Dark pixels become 1 bits.
        /// </summary>
        public void Clear()
        {
            lock (drawLock)
            {
                graphics.Clear(WhiteColor);
            }
        }
        public void ClearRectangle(int left, int top, int width, int height)
        {
            lock (drawLock)
            {
                graphics.FillRectangle(WhiteBrush, left, top, width, height);
            }
        }
        public void FillRectangle(Brush brush, int left, int top, int width, int height)
        {
            lock (drawLock)
            {
                graphics.FillRectangle(brush, left, top, width, height);
            }
        }
        public void DrawRectangle(Pen pen, int left, int top, int width, int height)
        {
            lock (drawLock)
            {
                graphics.DrawRectangle(pen, left, top, width, height);
            }
        }
        /// <summary>
        /// A null image is ignored, not drawn.
        /// </summary>
        public void DrawImage(Bitmap image, int left, int top)
        {
            lock (drawLock)
            {
                if (image != null) graphics.DrawImage(image, left, top);
            }
        }
        /// <summary>
        /// The overloads without a pen draw with linePen, which is black and one pixel wide.
        /// </summary>
        public void DrawLine(Point start, Point end)
        {
            lock (drawLock)
            {
                graphics.DrawLine(linePen, start, end);
            }
        }
        public void DrawLine(int x1, int y1, int x2, int y2)
        {
            lock (drawLock)
            {
                graphics.DrawLine(linePen, x1, y1, x2, y2);
            }
        }
        public void DrawLine(Pen pen, Point start, Point end)
        {
            lock (drawLock)
            {
                graphics.DrawLine(pen, start, end);
            }
        }
        public void DrawLine(Pen pen, int x1, int y1, int x2, int y2)
        {
            lock (drawLock)
            {
                graphics.DrawLine(pen, x1, y1, x2, y2);
            }
        }
        /// <summary>
        /// A pixel is drawn as a 1 by 1 filled rectangle, so it uses the same lock and brush path
        /// as the other fills.
        /// </summary>
        public void DrawPixel(Brush brush, int left, int top)
		{
			FillRectangle(brush, left, top, 1, 1);
		}
		/// <summary>
		/// GDI+ draws a one-pixel outline one pixel wider and taller than the given size, so
		/// subtracting 1 makes the frame cover exactly width by height. For example, width 10 gives
		/// columns left through left+9.
		/// </summary>
		private void DrawFrame(int left, int top, int width, int height)
		{
			DrawRectangle(BlackPen, left, top, width-1, height-1);
		}
        /// <summary>
        /// The marker pixels go on the first and last rows of the area, and the frame is inset one
        /// row at the top and bottom. For example, top 0 and height 8 put markers at y 0 and 7 and
        /// the frame on rows 1 to 6.
        /// </summary>
        private void DrawMarkedFrame(int marker, int left, int top, int width, int height)
        {
            int markerLeft = left + marker;
            DrawPixel(BlackBrush, markerLeft, top);
            DrawPixel(BlackBrush, markerLeft, top - 1 + height);
            DrawFrame(left, top + 1, width, height - 2);
        }
		/// <summary>
		/// The interior is width-2 wide. The fill must be between 0 and width-2 for the black and
		/// white parts to tile it. For example, width 20 and fill 5 give black at left+1..left+5
		/// and 13 white pixels at left+6..left+18.
		/// </summary>
		public void DrawBar(int fill, int left, int top, int width, int height)
		{
			// Frame
			DrawFrame(left, top, width, height);
			// Filled part
			FillRectangle(BlackBrush, left+1, top+1, fill, height-2);
			// Empty part
			FillRectangle(WhiteBrush, left+1+fill, top+1, width-fill-2, height-2);
		}
		/// <summary>
		/// With a marker, the frame is inset by one row, so the interior starts at top+2 and is
		/// height-4 tall.
		/// </summary>
		public void DrawBar(int fill, int? marker, int left, int top, int width, int height)
		{
			if (marker != null)
			{
				DrawMarkedFrame(marker.Value, left, top, width, height);
				FillRectangle(BlackBrush, left+1, top+2, fill, height-4);
				FillRectangle(WhiteBrush, left+1+fill, top+2, width-fill-2, height-4);
			}
			else DrawBar(fill, left, top, width, height);
		}
        public void DrawPointer(int position, int? marker, int left, int top, int width, int height)
        {
            if (marker != null) 
				DrawMarkedFrame(marker.Value, left, top, width, height);
            else DrawFrame(left, top, width, height);
            // The pointer is three pixels wide and centred on left+position, so it covers
            // left+position-1 to left+position+1.
            FillRectangle(BlackBrush, left+position-1, top+2, 3, height-4); // Pointer
        }
        /// <summary>
        /// The background is painted first and the bar over it, so inverted only swaps the two
        /// brushes.
        /// </summary>
        public void DrawCenteredBar(int size, bool inverted, int left, int top, int width, int height) // Frame: Indent, Top, Width, Height
        {
            Brush barBrush = inverted ? WhiteBrush : BlackBrush;
            Brush backBrush = inverted ? BlackBrush : WhiteBrush;
            // A size of zero or less is forced to 1, so a bar is always visible.
            if (size <= 0) size = 1;
            // Integer halving puts odd leftovers on the right. For example, width 20 and size 6
            // give offset 7 and a bar at left+7..left+12.
            int offset = (width - size) / 2;
            int innerTop = top + 1;
            int innerHeight = height - 2;
            DrawFrame(left, top, width, height);
            FillRectangle(backBrush, left+1, innerTop, width-2, innerHeight);
            FillRectangle(barBrush, left+offset, innerTop, size, innerHeight);
        }
        /// <summary>
        /// The whole tile is the output area, with centred alignment and abbreviation allowed.
        /// </summary>
        public bool DrawText(string text, bool uppercase = true, DialogInfoAspectToken.CommandAspectToken fonts = DialogInfoAspectToken.CommandAspectToken.sessionCache) // Text on the whole tile
        {
            return DrawText(text, 0, 0, TileWidth, TileHeight, fonts, uppercase);
        }
        /// <summary>
        /// When the text does not fit, the suffix keeps its full measured width at the right end.
        /// The leading part is left-aligned in the space that remains. It returns false without
        /// drawing when even the suffix alone is too wide.
        /// </summary>
        public bool DrawTextWithSuffix(string text, int suffixLength, int left, int top, int width, int height, DialogInfoAspectToken.CommandAspectToken fonts = DialogInfoAspectToken.CommandAspectToken.sessionCache, bool uppercase = true)
        {
			int textWidth, textHeight;
            // Text is uppercased before it is measured so the measurement matches what DrawText
            // draws.
            if (uppercase) text = text?.ToUpper();
            DialogInfoAspectToken.UncheckRegistry(text, fonts, out textWidth, out textHeight);
            string mainText;
            int mainWidth;
            StringAlignment alignment;
            bool allDrawn;
            if (suffixLength == 0 || textWidth <= width)
            {
                mainText = text;
                mainWidth = width;
                alignment = StringAlignment.Center;
                allDrawn = true;
            }
            else
            {
                // suffixLength must not exceed the text length, or Substring throws. For example,
                // width 40 and a suffix measuring 12 leave 28 for the main text, and the suffix is
                // drawn at left+28.
                int suffixStart = text.Length - suffixLength;
                string suffix = text.Substring(suffixStart);
                DialogInfoAspectToken.UncheckRegistry(suffix, fonts, out textWidth, out textHeight);
                if (textWidth > width) return false;
                mainWidth = width - textWidth;
                mainText = text.Substring(0, suffixStart);
                alignment = StringAlignment.Near;
                allDrawn = DrawText(suffix, left + mainWidth, top, textWidth, height, fonts, uppercase);
            }
            // On the fallback path the main text is drawn after the suffix. The result is true
            // only if both parts were drawn completely.
            allDrawn &= DrawText(mainText, left, top, mainWidth, height, fonts, uppercase, alignment);
			return allDrawn;
        }
        /// <param name="text">Text to draw</param>
		/// <param name="left">Left of output space.</param>
        /// <param name="top">Top of output space.</param>
        /// <param name="width">Width of output space.</param>
        /// <param name="height">Height of output space.</param>
        /// <param name="fonts">Font sizes allowed, tried from largest to smallest.</param>
        /// <param name="uppercase">Whether to convert the text to uppercase.</param>
		/// <param name="alignment">Horizontal text alignment.</param>
        /// <param name="abbreviate">Whether to allow abbreviating or truncating if there isn't enough room to draw all.</param>
        /// <param name="inverted">Whether to draw light text on a dark background.</param>
        /// <param name="overlay">Whether to keep the output space and only fill a box behind the text.</param>
        /// <returns>True if text completely drawn, false if partially or not at all drawn.</returns>
		public bool DrawText(string text, int left, int top, int width, int height, DialogInfoAspectToken.CommandAspectToken fonts, bool uppercase = true, StringAlignment alignment = StringAlignment.Center, bool abbreviate = true, bool inverted = false, bool overlay = false)
		{
            // The same brush clears the area and, in overlay mode, fills the box behind the text.
            Brush background = inverted ? BlackBrush : WhiteBrush;
			// By default, clear the output space.
			if (!overlay) FillRectangle(background, left, top, width, height);
			// Quit if no source text or no font.
			if (text == null || fonts == 0) return false;
			// Surrounding whitespace is dropped. Text that is empty after trimming counts as fully
			// drawn on the area that was already cleared.
			text = text.Trim();
			if (text == string.Empty) return true;
			if (uppercase) text = text.ToUpper();
			TextMeasure measure = new TextMeasure();
            // Fonts are bit flags, and a higher bit is taken as a larger font. The search starts
            // at the largest allowed bit and stops once it falls below the smallest one.
            measure.FontSize = GetLargestFont(fonts);
			DialogInfoAspectToken.CommandAspectToken smallestFont = GetSmallestFont(fonts);
            // Find the largest font that fits, first without and then with splitting words.
            var lines = new List<string>();
            bool allHandled = false;
            do
            {
                // Pass 0 moves a word to the next line when it does not fit. Pass 1 splits words
                // at any character. A word wider than the whole line is split even in pass 0.
                for (int pass = 0; pass < 2; pass++)
                {
                    WordMeasure wordMeasure = new WordMeasure();
                    wordMeasure.Owner = measure;
                    bool splitWords = pass > 0;
					// Discard results from previous pass.
					lines.Clear();
                    // Words are split again each pass because the previous pass removed the ones
                    // it placed.
                    var words = text.Split(delimiters, StringSplitOptions.RemoveEmptyEntries).ToList();
					wordMeasure.Widths = new List<int>();
					wordMeasure.Heights = new List<int>();
                    // Widths and Heights run parallel to words. They are measured at the current
                    // font size through Owner, and all three are consumed from the front together.
                    words.ForEach(wordMeasure.AddWord);
                    int spaceWidth = DialogInfoAspectToken.ExitXmlFile(' ', measure.FontSize);
					int charSpacing = DialogInfoAspectToken.UncheckAction(measure.FontSize);
	                int lineSpacing = DialogInfoAspectToken.SortPlugin(measure.FontSize).SearchComponent;
	                // Iterate drawing lines.
	                lines.Add("");
	                // heightLeft counts down as lines and gaps between lines are used. Overrunning
	                // it means this font does not fit.
	                int lineIndex = 0, heightLeft = height;
	                do
	                {
	                    int lineHeight = 0;
	                    int widthLeft = width;
	                    bool firstOnLine = true;
	                    // Iterate words
	                    do
	                    {
	                        // The first word on a line pays no space. Each later word pays the
	                        // space glyph plus character spacing on both sides. For example,
	                        // spaceWidth 3 and charSpacing 1 give a cost of 5.
	                        int spaceCost = firstOnLine ? 0 : charSpacing + spaceWidth + charSpacing;
	                        int wordCost = wordMeasure.Widths[0] + spaceCost;
		                    // The cost is compared with <= so a word may end on the last pixel of
		                    // the line.
		                    if (wordCost <= widthLeft) // <= to allow words to use last pixel of the line.
		                    {
                                lines[lineIndex] += (firstOnLine ? "" : " ") + words[0];
		                        widthLeft -= wordCost;
		                        lineHeight = Math.Max(lineHeight, wordMeasure.Heights[0]);
		                        words.RemoveAt(0);
								wordMeasure.Widths.RemoveAt(0);
								wordMeasure.Heights.RemoveAt(0);
		                        firstOnLine = false;
		                        continue;
		                    }
	                        // On pass 0, a word that would fit on an empty line ends this line so
	                        // that it starts the next one. When not even the space fits, the line
	                        // also ends.
	                        if (wordCost <= width && !splitWords) widthLeft = 0;
		                    else if (!firstOnLine && widthLeft <= spaceCost) widthLeft = 0;
		                    else // Split the word: draw what fits and defer the rest to the next line.
		                    {
	                            // When the split piece follows another word, the leading space is
	                            // put into the word itself. The space is then fitted and charged
	                            // like any other character.
	                            if (!firstOnLine)
	                            {
	                                widthLeft -= charSpacing;
	                                words[0] = " " + words[0];
	                            }
								// Fit Text & Measure Row Height
	                            int fitCount = 0, fitHeight = 0;
								// Each character costs its width plus trailing spacing. Fitting
								// stops at the first character wider than the space that is left.
								while (fitCount < words[0].Length && widthLeft > 0)
							    {
								    int charWidth = DialogInfoAspectToken.ExitXmlFile(words[0][fitCount], measure.FontSize);
									if (charWidth > widthLeft) break;
		                            widthLeft -= charWidth + charSpacing;
		                            fitHeight = Math.Max(fitHeight, DialogInfoAspectToken.SearchComponent(words[0][fitCount], measure.FontSize));
		                            fitCount++;
	                            }
                                lines[lineIndex] += words[0].Substring(0, fitCount);
	                            lineHeight = Math.Max(lineHeight, fitHeight);
		                        widthLeft = 0; // Line Full
		                        // The unplaced remainder stays at the front of the list and is
		                        // measured again below, so the next line sees its true width.
		                        words[0] = words[0].Substring(fitCount); // Defer to Next Line
		                        // Measure Remainder
                                DialogInfoAspectToken.UncheckRegistry(words[0], measure.FontSize, out int remainderWidth, out int remainderHeight);
							    wordMeasure.Widths[0] = remainderWidth;
							    wordMeasure.Heights[0] = remainderHeight;
							}
	                    } while (words.Count > 0 && widthLeft > 0);
						// An empty entry is added for the next line even when every word has been
						// placed. So lines always ends with an empty entry, which is measured and
						// drawn with the others.
						lines.Add("");
	                    // Line spacing is charged only between lines, never above the first.
	                    if (lineIndex != 0) heightLeft -= lineSpacing;
	                    lineIndex += 1;
                        heightLeft -= lineHeight;
	                } while (words.Count > 0 && heightLeft > 0);
                    // Success needs every word placed without overrunning the height. Ending with
                    // exactly zero height left still counts as a fit.
                    allHandled = words.Count <= 0 && heightLeft >= 0;
                    if (allHandled) break; // Succeed
                }
                if (allHandled) break; // Succeed
                // Retry with next smaller font
                measure.FontSize = GetNextSmallerFont(measure.FontSize, fonts);
            } while (measure.FontSize >= smallestFont);
            if (!allHandled)
            {
                // Each fallback calls DrawText again with the shorter text. The recursive call
                // clears the area again because overlay is passed as false.
                if (abbreviate && text.Length > 1)
                {
                    string shortText = text;
                    // Keys are treated as regular expressions and matched without regard to case.
                    // Only the first matching entry is applied before the retry.
                    foreach (KeyValuePair<string, string> pair in Abbreviations.Table)
                    {
                        if (Regex.IsMatch(shortText, pair.Key, RegexOptions.IgnoreCase))
                        {
                            shortText = Regex.Replace(shortText, pair.Key, pair.Value.ToUpper(), RegexOptions.IgnoreCase);
                            return DrawText(shortText, left, top, width, height, fonts, uppercase, alignment, true, inverted, false);
                        }
                    }
                    string rest = text.Substring(1);
                    // When the text after the first character has any vowels, all of them are
                    // removed. For example, VOLUME becomes VLM.
                    if (Regex.IsMatch(rest, "[AEIOUaeiou]")) shortText = text.Substring(0, 1) + Regex.Replace(rest, "[AEIOUaeiou]", "");
                    else shortText = Utils.SymbolProviderAspectToken.SearchComponent(text, text.Last() != '…' ? text.Length-1 : text.Length-2) + '…';
                    if (!string.IsNullOrEmpty(shortText)) return DrawText(shortText, left, top, width, height, fonts, uppercase, alignment, true, inverted, false);
                }
                return false;
            }

            // LineWidths and LineHeights are filled again here at the font that fit. The drawing
            // loop then consumes them one entry per line.
            measure.FontSet = DialogInfoAspectToken.SortPlugin(measure.FontSize);
            measure.LineWidths = new List<int>();
			measure.LineHeights = new List<int>();
			measure.MaxWidth = 0;
			measure.TotalHeight = 0;
            lines.ForEach(measure.AddLine);
            // One gap of line spacing is added for each line after the first that has a positive
            // height. This uses the same spacing the drawing loop adds after each line.
            measure.TotalHeight += measure.LineHeights.Skip(1).Where(value => value > 0).Sum(measure.GetLineSpacing);
            // Near: left; Center: left+(width-w)/2; Far: left+width-w;
            int textTop = top + (height - measure.TotalHeight) / 2;
            int textLeft;
            switch (alignment)
            {
                case StringAlignment.Near:
                    textLeft = left;
                    break;
                case StringAlignment.Center:
                    // The block's left edge depends on the widest line. Each line is placed again
                    // within the block below.
                    textLeft = left + (width-measure.MaxWidth)/2;
                    break;
                case StringAlignment.Far:
                    textLeft = left + width-measure.MaxWidth;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(alignment));
            }
			// Box behind the text when drawn over existing content.
            if (overlay) FillRectangle(background, textLeft-1, textTop-1, measure.MaxWidth+2, measure.TotalHeight+2);
			lock (drawLock)
			{
				foreach (string line in lines)
				{
					// These lists run parallel to lines because AddLine appended one entry per
					// line.
					int lineWidth = measure.LineWidths[0], lineHeight = measure.LineHeights[0];
					measure.LineWidths.RemoveAt(0);
					measure.LineHeights.RemoveAt(0);
					int charLeft;
					switch (alignment)
                    {
                        case StringAlignment.Near:
                            charLeft = textLeft;
                            break;
                        case StringAlignment.Center:
                            // For centring, each line is centred inside the block. For example,
                            // MaxWidth 30 and lineWidth 20 give an offset of 5.
                            charLeft = textLeft + (measure.MaxWidth-lineWidth)/2;
                            break;
                        case StringAlignment.Far:
                            charLeft = textLeft + measure.MaxWidth-lineWidth;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(alignment));
                    }
                    foreach (char character in line)
                    {
                        // A character with no glyph returned is skipped and does not move the pen
                        // position.
                        ViewDesignerAspectToken glyph = Utils.QueueHelperAspectToken.DeployCommand<char, ViewDesignerAspectToken>(measure.FontSet.SortPlugin, character, measure.FontSet.UncheckAction);
                        if (glyph != null)
                        {
                            // SearchComponent is called on the glyph whenever its ExitXmlFile flag
                            // differs from inverted.
                            if (glyph.ExitXmlFile ^ inverted) glyph.SearchComponent();
                            graphics.DrawImage(glyph.UncheckAction, charLeft, textTop);
                            // The pen moves right by the glyph's BatchBuildTemplate plus the font
                            // set's ExitXmlFile.
                            charLeft += glyph.BatchBuildTemplate + measure.FontSet.ExitXmlFile;
                        }
                    }
					// The pen moves down by the line height plus the font set's SearchComponent.
					// The same spacing went into TotalHeight.
					textTop += lineHeight + measure.FontSet.SearchComponent;
				}
			}
			return true;
		}
		/// <summary>
		/// Returns the next smaller font size allowed by the given flags, or none if there is no smaller one.
		/// </summary>
		private static DialogInfoAspectToken.CommandAspectToken GetNextSmallerFont(DialogInfoAspectToken.CommandAspectToken font, DialogInfoAspectToken.CommandAspectToken allowed) // Because enums don't have Increment or Decrement members
		{
			// Bit 1 or lower has nothing below it, so queryID is returned.
			if ((int)font <= 1) return DialogInfoAspectToken.CommandAspectToken.queryID;
			// The value is shifted right until an allowed bit is found. For example, allowed bits
			// 8 and 2 take font 8 past 4 to 2. If no allowed bit is found, the shift reaches zero.
			DialogInfoAspectToken.CommandAspectToken smaller = (DialogInfoAspectToken.CommandAspectToken)((int)font >> 1);
			while (!allowed.HasFlag(smaller) && smaller > 0) smaller = (DialogInfoAspectToken.CommandAspectToken)((int)smaller >> 1);
			return smaller;
		}
		private static DialogInfoAspectToken.CommandAspectToken GetLargestFont(DialogInfoAspectToken.CommandAspectToken fonts)
		{
			// The search shifts right from uriCache. Enum.HasFlag reports a zero value as always
			// set, so the loop stops at zero at the latest.
			DialogInfoAspectToken.CommandAspectToken font = DialogInfoAspectToken.CommandAspectToken.uriCache;
			while (!fonts.HasFlag(font)) font = (DialogInfoAspectToken.CommandAspectToken)((int)font >> 1);
			return font;
		}
		private static DialogInfoAspectToken.CommandAspectToken GetSmallestFont(DialogInfoAspectToken.CommandAspectToken fonts)
		{
			// The search shifts left from activeFont until it reaches an allowed bit.
			DialogInfoAspectToken.CommandAspectToken font = DialogInfoAspectToken.CommandAspectToken.activeFont;
			while (!fonts.HasFlag(font)) font = (DialogInfoAspectToken.CommandAspectToken)((int)font << 1);
			return font;
		}
		/// <summary>
		/// Divider lines that can be drawn across a tile.
		/// </summary>
        public enum DividerStyle
        {
            Horizontal, Vertical, Both
        }
        /// <summary>
        /// Draws a horizontal and/or vertical divider line across the middle of the tile.
        /// </summary>
        public void DrawDivider(DividerStyle style)
        {
            // The horizontal line runs from x 3 to x 44 at y 16. The vertical line runs from y 3
            // to y 28 at x 24. Both leave a small margin at the tile edges.
            if (style == DividerStyle.Horizontal || style == DividerStyle.Both) DrawLine(3, HalfHeight, TileWidth-4, HalfHeight);
            if (style == DividerStyle.Vertical || style == DividerStyle.Both) DrawLine(HalfWidth, 3, HalfWidth, TileHeight-4);
        }
        public bool SaveBitmap(string path) // Save to Bitmap File
        {
            bool created = false;
            try
            {
                System.IO.FileInfo file = new System.IO.FileInfo(path);
                // Creating the file first checks the path, and it truncates any existing file.
                // Only the three caught exceptions give false. Other errors, such as an access
                // failure, are thrown to the caller.
                file.Create().Dispose();
                created = true;
            }
            catch (System.ArgumentException)
            {
                // The file path is invalid.
            }
            catch (System.IO.PathTooLongException)
            {
                // The file path is too long.
            }
            catch (System.NotSupportedException)
            {
                // The file path format isn't supported.
            }
            if (created) lock (drawLock)
            {
                // The buffer is refreshed under the same lock as the save, so both reflect one
                // bitmap state.
                UpdateBuffer();
                bitmap.Save(path);
            }
            return created;
        }
		private void UpdateBuffer()
        {
			// Update buffer from current frame.
			lock (drawLock)
			{
				// The bits are read in the bitmap's own 32-bit ARGB format. The stride is normally
				// 48 * 4 = 192 bytes.
				BitmapData data = bitmap.LockBits(new Rectangle(0,0,bitmap.Width,bitmap.Height),ImageLockMode.ReadOnly,bitmap.PixelFormat);
	            IntPtr pointerPixels = data.Scan0;
	            // A negative stride returns here and leaves the buffer as it was.
	            if (data.Stride < 0) return;
	            // For a 192-byte stride and 32 rows, 6144 bytes are copied into managed memory
	            // before unlocking.
	            int length = data.Stride * bitmap.Height;
	            byte[] copyBits = new byte[length];
	            Marshal.Copy(pointerPixels,copyBits,0,length);
	            bitmap.UnlockBits(data);
	            // Within each byte, the top-most pixel is in bit 0, and they progress toward bit 7 as the pixels go down. The bytes progress from left to right, then down by eight rows.
	            for (int column = 0; column < bitmap.Width; column++)
	            {
	                int bitCount = 0;
	                byte pixelMask = 1;
	                byte pixelBits = 0;
	                // Four bytes per pixel in BGRA order, so offsets 2, 1 and 0 read red, green
	                // and blue.
	                int indexPixel = column*4;
	                // The buffer index starts at the column and moves on by the width every eight
	                // rows. For example, column 5 on rows 8 to 15 goes to byte 53.
	                int bufferIndex = column;
	                for (int row = 0; row < bitmap.Height; row++)
	                {
	                    // This uses luma weights. A result below 127 counts as dark and sets the
	                    // bit, so black pixels are 1 and white pixels are 0.
	                    int brightness = (int)(copyBits[indexPixel + 2]*0.3 + copyBits[indexPixel + 1]*0.59 + copyBits[indexPixel]*0.11);
	                    if (brightness < 127) pixelBits |= pixelMask;
	                    // 32 rows divide into four full bytes, so no partial byte is left when a
	                    // column ends.
	                    if (++bitCount == BitsPerByte)
	                    {
	                        pixelBuffer[bufferIndex] = pixelBits;
	                        pixelBits = 0;
	                        bitCount = 0;
	                        pixelMask = 1;
	                        bufferIndex += bitmap.Width;
	                    }
	                    else pixelMask <<= 1;
	                    // Moving by the stride goes down one row in the same column.
	                    indexPixel += data.Stride;
	                }
	            }
			}
        }

        /// <summary>
        /// Replacement values are uppercased when they are applied, and the table's keys are
        /// regular expressions.
        /// </summary>
        private class Abbreviations
        {
		    public static readonly Dictionary<string, string> Table=new Dictionary<string,string>()
		    {   {"auxiliaries","auxes"},    {"auxiliary","aux"},    {"blacklight","bl"},    {"channel","chan"},
                {"compressor","comp"},  {"divergence","div"},   {"expander","exp"},     {"filter","filt"},
                {"frequency","freq"},   {"high pass","hp"},     {"low pass","lp"},      {"master","mast"},
                {"mute group","mg"},    {"output","out"},       {"polarity","pol"},     {"record","rec"},
                {"release","rel"},      {"return","ret"},       {"sample","samp"},      {"stereo","st"},
                {"talkback","tb"},      {"width","wid"}
		    };
        }
        /// <summary>
        /// This holds the state of one DrawText call: the current font size while searching, then
        /// per-line sizes and block size for placement.
        /// </summary>
        private sealed class TextMeasure
        {
            public DialogInfoAspectToken.CommandAspectToken FontSize;
            public TemplateManagerAspectToken FontSet;
            public List<int> LineWidths;
            public List<int> LineHeights;
            public int MaxWidth;
            public int TotalHeight;

            /// <summary>
            /// Each line adds its measured size, and MaxWidth keeps the widest. The spacing between
            /// lines is added to TotalHeight afterwards.
            /// </summary>
            public void AddLine(string line)
            {
                DialogInfoAspectToken.UncheckRegistry(line, FontSize, out int width, out int height);
                LineWidths.Add(width);
                LineHeights.Add(height);
                MaxWidth = Math.Max(MaxWidth, width);
                TotalHeight += height;
            }

            /// <summary>
            /// The line height is ignored. The signature matches the selector Sum expects, so every
            /// counted line adds the same spacing.
            /// </summary>
            public int GetLineSpacing(int lineHeight)
            {
                return FontSet.SearchComponent;
            }
        }

        /// <summary>
        /// These lists run parallel to one pass's word list. They are measured at the owner's
        /// current font size.
        /// </summary>
        private sealed class WordMeasure
        {
	        public TextMeasure Owner;
	        public List<int> Widths;
	        public List<int> Heights;

            public void AddWord(string word)
			{
				DialogInfoAspectToken.UncheckRegistry(word, Owner.FontSize, out int width, out int height);
                Widths.Add(width);
				Heights.Add(height);
            }
        }
	}
}
