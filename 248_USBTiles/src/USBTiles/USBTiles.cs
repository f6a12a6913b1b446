/*
 * Two separate pieces share this file: a small bitmap font system and a set of LED tiles driven by
 * meter readings. Glyphs are bitmaps with one pixel per character cell, built from string rows.
 * They are grouped per font in a character dictionary that also holds spacing values, and the
 * static helpers pick a font from a flag value to measure text. The tiles write a 16-bit mask to
 * the parent's ChangeDrive: the base tile copies an integer, while the meter tiles read levels
 * from MeterSlots.AddinLayout, convert them to dB and count the thresholds passed. Prepare must
 * run before ReplaceSymbol so the meter entry is set; without it the mask is written as 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using PRIRORA.DisplayUtils;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace USBTiles
{
    public static class PageDesignerPaneSite
    {
        /// <summary>
        /// Selects a font. RebuildStore accepts only the single-bit values 1, 2, 4, 8 and 16, so 0
        /// and any combination of flags throw. firstVersion and nameLength share values with
        /// sessionPosition and nameHandle, so they resolve to the same fonts.
        /// </summary>
        [Flags]
        public enum MemoryConverterPaneSite
        {
            childHandler = 0,
            sessionPosition = 1,
            idInstance = 2,
            userDataAvailable = 4,
            containerInstance = 8,
            nameHandle = 16,
            firstVersion = 1,
            nameLength = 16
        }

        /// <summary>
        /// Font instances returned by RebuildStore, one per accepted flag bit, in bit order.
        /// </summary>
        public static readonly OptionsCollectionPaneSite childHandler;
        public static readonly OptionsCollectionPaneSite sessionPosition;
        public static readonly OptionsCollectionPaneSite idInstance;
        public static readonly OptionsCollectionPaneSite userDataAvailable;
        public static readonly OptionsCollectionPaneSite containerInstance;

        /// <summary>
        /// Maps a single flag to its font: 1 to childHandler, 2 to sessionPosition, 4 to
        /// idInstance, 8 to userDataAvailable and 16 to containerInstance. Every other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static OptionsCollectionPaneSite RebuildStore(MemoryConverterPaneSite childHandler)
        {
            switch (childHandler)
            {
                case MemoryConverterPaneSite.sessionPosition:
                    return PageDesignerPaneSite.childHandler;
                case MemoryConverterPaneSite.idInstance:
                    return PageDesignerPaneSite.sessionPosition;
                case MemoryConverterPaneSite.userDataAvailable:
                    return PageDesignerPaneSite.idInstance;
                case MemoryConverterPaneSite.containerInstance:
                    return PageDesignerPaneSite.userDataAvailable;
                case MemoryConverterPaneSite.nameHandle:
                    return PageDesignerPaneSite.containerInstance;
                default:
                    throw new ArgumentOutOfRangeException("font");
            }
        }

        /// <summary>
        /// Returns the font's DisconnectServer value, which is the gap that CloseConfig adds after
        /// each character.
        /// </summary>
        public static int AttachAssistant(MemoryConverterPaneSite childHandler)
        {
            OptionsCollectionPaneSite optionsOfFont = RebuildStore(childHandler);

            return optionsOfFont.DisconnectServer;
        }

        public static int DisconnectServer(char childHandler, MemoryConverterPaneSite sessionPosition)
        {
            OptionsCollectionPaneSite optionsOfFont = RebuildStore(sessionPosition);
            // LoadMenuItem gets the font's glyph dictionary, the character, and the font's
            // AttachAssistant glyph as the default; a null result throws instead of yielding a
            // zero width.
            DockingPaneSerializerPaneSite glyphSize = Utils.TextFileContextPaneSite.LoadMenuItem(optionsOfFont.RebuildStore, childHandler, optionsOfFont.AttachAssistant);

            if (glyphSize == null)
                throw new Exception("TryGetValueOrDefault failed.");

            // Glyph width in pixels, the column count the glyph was built with.
            return glyphSize.OrderDisk;
        }

        /// <summary>
        /// Same lookup as DisconnectServer, but returns the glyph height, which is its row count.
        /// </summary>
        public static int AttachContext(char childHandler, MemoryConverterPaneSite sessionPosition)
        {
            OptionsCollectionPaneSite optionsOfFont = RebuildStore(sessionPosition);
            DockingPaneSerializerPaneSite glyphSize = Utils.TextFileContextPaneSite.LoadMenuItem(optionsOfFont.RebuildStore, childHandler, optionsOfFont.AttachAssistant);

            if (glyphSize == null)
                throw new Exception("TryGetValueOrDefault failed.");

            return glyphSize.RebuildStore;
        }

        /// <summary>
        /// Measures one line: idInstance receives the total width and userDataAvailable the tallest
        /// glyph height. The font is resolved before the empty check, so a bad flag throws even for
        /// an empty string, while null or empty text yields 0 and 0.
        /// </summary>
        public static void CloseConfig(string childHandler, MemoryConverterPaneSite sessionPosition, out int idInstance, out int userDataAvailable)
        {
            idInstance = 0;
            userDataAvailable = 0;

            OptionsCollectionPaneSite optionsOfFont = RebuildStore(sessionPosition);
            if (string.IsNullOrEmpty(childHandler))
                return;

            foreach (char ch in childHandler)
            {
                DockingPaneSerializerPaneSite charInfo = Utils.TextFileContextPaneSite.LoadMenuItem(optionsOfFont.RebuildStore, ch, optionsOfFont.AttachAssistant);

                // Characters that resolve to null are skipped and add neither width nor spacing.
                if (charInfo == null)
                    continue;

                // Each glyph adds its width plus the character gap, so a gap also lands after the
                // last glyph. Example: widths 5 and 4 with gap 1 give 6 + 5 = 11.
                idInstance += charInfo.OrderDisk + optionsOfFont.DisconnectServer;
                userDataAvailable = Math.Max(userDataAvailable, charInfo.RebuildStore);
            }

            // Removes the trailing gap, so the 11 above becomes 10; a total no larger than one gap
            // is left as is.
            if (idInstance > optionsOfFont.DisconnectServer)
                idInstance -= optionsOfFont.DisconnectServer;
        }

        /// <summary>
        /// Measures lines stacked vertically: the width is that of the widest line, and the height
        /// is the sum of line heights with the font's AttachContext value as the gap between lines.
        /// </summary>
        public static void CloseConfig(IEnumerable<string> childHandler, MemoryConverterPaneSite sessionPosition, out int idInstance, out int userDataAvailable)
        {
            int charSpacing = RebuildStore(sessionPosition).AttachContext;

            idInstance = 0;
            userDataAvailable = 0;
            foreach (string text in childHandler)
            {
                int lineHeight;
                int lineWidth;
                // Given the out order of the single-line overload, lineHeight receives the line's
                // width and lineWidth its height.
                CloseConfig(text, sessionPosition, out lineHeight, out lineWidth);
                idInstance = Math.Max(idInstance, lineHeight);
                userDataAvailable += lineWidth + charSpacing;
            }

            if (userDataAvailable > charSpacing)
                userDataAvailable -= charSpacing;
        }

    }

    /// <summary>
    /// One glyph held as a bitmap with one pixel per character cell; the instance owns the bitmap,
    /// and AttachContext replaces it.
    /// </summary>
    public class DockingPaneSerializerPaneSite
    {
        /// <summary>
        /// True while the bitmap holds the color-inverted image; each AttachContext call toggles
        /// it.
        /// </summary>
        private bool childHandler;

        private Bitmap sessionPosition;
        private readonly int idInstance;
        private readonly int userDataAvailable;

        /// <summary>
        /// childHandler supplies one string per pixel row and sessionPosition the width, while the
        /// row count sets the height. Cells other than a space get the foreground brush; all others
        /// keep the background color. Rows shorter than the width are padded with spaces, and
        /// characters beyond the width are ignored.
        /// </summary>
        public DockingPaneSerializerPaneSite(string[] childHandler, int sessionPosition)
        {
            idInstance = sessionPosition;
            userDataAvailable = childHandler.Length;
            this.sessionPosition = new Bitmap(idInstance, userDataAvailable, PixelFormat.Format32bppArgb);

            Graphics imageGraphics = Graphics.FromImage(this.sessionPosition);
            // The background is cleared first so that only the marked cells need painting.
            imageGraphics.Clear(NetworkListPaneSite.lastCategory);

            for (int y = 0; y < childHandler.Length; y++)
            {
                string line = childHandler[y];
                if (line.Length < sessionPosition)
                    line = line.PadRight(sessionPosition);

                for (int x = 0; x < sessionPosition; x++)
                {
                    if (line[x] != ' ')
                        imageGraphics.FillRectangle(NetworkListPaneSite.previousUserData, x, y, 1, 1);
                }
            }
            imageGraphics.Dispose();
        }

        public int OrderDisk
        {
            get { return idInstance; }
        }

        public int RebuildStore
        {
            get { return userDataAvailable; }
        }

        public Bitmap AttachAssistant
        {
            get { return sessionPosition; }
        }

        public bool DisconnectServer
        {
            get { return childHandler; }
        }

        /// <summary>
        /// Inverts the glyph: the matrix maps each color channel c to 1 - c and keeps alpha, so two
        /// calls restore the original colors. The old bitmap is disposed, so a Bitmap obtained
        /// earlier from AttachAssistant must not be used after this call.
        /// </summary>
        public void AttachContext()
        {
            //Inverse the image
            var invertedImage = new Bitmap(idInstance, userDataAvailable);
            Graphics imgGraphics = Graphics.FromImage(invertedImage);

            var cm = new ColorMatrix(new float[][]
			                             {
			                                 new float[] {-1, 0, 0, 0, 0},
			                                 new float[] {0, -1, 0, 0, 0},
			                                 new float[] {0, 0, -1, 0, 0},
			                                 new float[] {0, 0, 0, 1, 0},
			                                 new float[] {1, 1, 1, 0, 1}
			                             });

            var ia = new ImageAttributes();
            ia.SetColorMatrix(cm);
            // The target rectangle matches the source size, so pixels are copied one to one
            // through the matrix.
            imgGraphics.DrawImage(sessionPosition, new Rectangle(0, 0, idInstance, userDataAvailable), 0, 0, sessionPosition.Width, sessionPosition.Height, GraphicsUnit.Pixel, ia);
            imgGraphics.Dispose();
            ia.Dispose();

            sessionPosition.Dispose();
            sessionPosition = invertedImage;
            childHandler = !DisconnectServer;
        }
    }

    public class OptionsCollectionPaneSite
    {
        private readonly Dictionary<char, DockingPaneSerializerPaneSite> childHandler;
        private readonly DockingPaneSerializerPaneSite sessionPosition;
        private readonly int idInstance;
        private readonly int userDataAvailable;
        private readonly int containerInstance;

        /// <summary>
        /// Keeps the passed dictionary and adds blank space and tab glyphs, five rows high and
        /// idInstance wide; if either key is already present, Add throws. userDataAvailable becomes
        /// the character gap (DisconnectServer) and containerInstance the line gap (AttachContext).
        /// </summary>
        public OptionsCollectionPaneSite(Dictionary<char, DockingPaneSerializerPaneSite> childHandler, DockingPaneSerializerPaneSite sessionPosition, int idInstance, int userDataAvailable, int containerInstance)
        {
            this.childHandler = childHandler;
            this.childHandler.Add((char)32, new DockingPaneSerializerPaneSite(new[] { " ", " ", " ", " ", " " }, idInstance));
            this.childHandler.Add((char)9, new DockingPaneSerializerPaneSite(new[] { " ", " ", " ", " ", " " }, idInstance));
            this.sessionPosition = sessionPosition;
            this.idInstance = userDataAvailable;
            this.userDataAvailable = containerInstance;

            // CloseConfig reports the tallest glyph, space and tab included, so it is at least 5.
            foreach (KeyValuePair<char, DockingPaneSerializerPaneSite> pair in this.childHandler)
                this.containerInstance = Math.Max(this.containerInstance, pair.Value.RebuildStore);
        }

        public Dictionary<char, DockingPaneSerializerPaneSite> RebuildStore
        {
            get { return childHandler; }
        }

        public DockingPaneSerializerPaneSite AttachAssistant
        {
            get { return sessionPosition; }
        }

        public int DisconnectServer
        {
            get { return idInstance; }
        }

        public int AttachContext
        {
            get { return userDataAvailable; }
        }

        public int CloseConfig
        {
            get { return containerInstance; }
        }

    }

    /// <summary>
    /// A tile that sets a row of USB LEDs from an integer value.
    /// </summary>
    public class ServerTablePaneSite : ImageInfoPaneSite
    {
        public ServerTablePaneSite(string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, ControlTablePaneSite containerInstance)
            : base(childHandler, sessionPosition, idInstance, userDataAvailable, null, containerInstance)
        {
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        /// <summary>
        /// Only integer values are applied; other event types leave the LEDs unchanged. In the
        /// default unchecked context the cast keeps the low 16 bits, so 70000 becomes 4464.
        /// </summary>
        public override void Display(ValueEventArgs e)
        {
            var intargs = e as IntValueEventArgs;
            if (intargs == null)
                return;

            ((ControlTablePaneSite)parentData).ChangeDrive = (ushort)intargs.IntValue;
        }
    }

    public abstract class EmulatorEditorPaneSite : ServerTablePaneSite
    {
        /// LED bar thresholds in dB
        protected readonly double[] logInitialized;

        protected MeterFormatConverter.SingleMeterBarInfo currentKeywords;

        /// <summary>
        /// Passes the tile to CloseDevice on the ConnectionTokenPaneSite singleton, then stores the
        /// thresholds, which must be sorted ascending for InsertConnection.
        /// </summary>
        protected EmulatorEditorPaneSite(string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, ControlTablePaneSite containerInstance, double[] nameHandle)
            : base(childHandler, sessionPosition, idInstance, userDataAvailable, containerInstance)
        {
            Singleton<ConnectionTokenPaneSite>.Instance.CloseDevice(this);
            logInitialized = nameHandle;
        }

        /// <summary>
        /// Keeps only the first meter bar built from the prepare data; with no sources
        /// currentKeywords becomes null, and the subclasses then write 0.
        /// </summary>
        public override void Prepare(PrepareEventArgs e)
        {
            var meterPrepareEventArgs = e as MeterPrepareEventArgs;
            if (meterPrepareEventArgs != null && meterPrepareEventArgs.NumMeterSources != 0)
                currentKeywords = MeterFormatConverter.ProcessPrepareData(1, meterPrepareEventArgs)[0];
            else
                currentKeywords = null;
        }

        // Reevaluates the meter and updates the LEDs
        public virtual void ReplaceSymbol()
        {
            // This needs to be implemented by a child class.
        }

        /// <summary>
        /// Counts the thresholds at or below the value, from 0 to Length. An exact hit at index i
        /// returns i + 1, and a miss returns the insertion index from the complement; -1, meaning
        /// below every threshold, gives 0 either way. Example with the peak thresholds: -25 dB
        /// misses with insertion index 3 and gives 3, while -24 dB hits index 3 and gives 4.
        /// </summary>
        protected static ushort InsertConnection(double[] childHandler, double sessionPosition)
        {
            int idx = Array.BinarySearch(childHandler, sessionPosition);
            if (idx >= -1)
                ++idx;
            else
                idx = ~idx;

            return (ushort)idx;
        }
    }

    /// <summary>
    /// A tile that displays the peak meter level.
    /// </summary>
    public class LinePaneSite : EmulatorEditorPaneSite
    {
        /// <summary>
        /// Display type passed to UncheckAddin when the rate of change is computed.
        /// </summary>
        private const MeterDisplayType activeContainer = MeterDisplayType.UntaggedPeakMeter;
        /// <summary>
        /// Floor level, 1 dB under the lowest threshold, so that a floor reading lights no level
        /// LED.
        /// </summary>
        private const double timerHandle = -43; // dB

        // LED thresholds in dB
        private static readonly double[] managerList = { -42d, -36d, -30d, -24d, -20d, -18d, -15d, -12d, -9d, -6d, -3d, -2d, -1d, 0d };
        /// <summary>
        /// Stopwatch timestamp of the previous ReplaceSymbol call. It starts at 0, so the first
        /// step spans a huge interval and the clamp below lets the display jump straight to the
        /// measured level.
        /// </summary>
        private long session;
        /// <summary>
        /// Linear equivalents of the lowest and highest thresholds: 10^(-42/20), about 0.00794, and
        /// 10^0 = 1.
        /// </summary>
        private static readonly double optionsInitialized = Math.Pow(10, 0.05 * managerList.Min());
        private static readonly double childColor = Math.Pow(10, 0.05 * managerList.Max());

        /// Displayed meter level in dB
        private double nextKeywords;

        /// Overload indication active
        private bool handlerAvailable;

        /// Bit of the LED to switch on in case of meter overload
        private readonly ushort lineCollection;

        public LinePaneSite(string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, ControlTablePaneSite containerInstance)
                : base(childHandler, sessionPosition, idInstance, userDataAvailable, containerInstance, managerList)
        {
            nextKeywords = timerHandle;
            handlerAvailable = false;
            // Bit 13, the LED of the 0 dB threshold, value 8192.
            lineCollection = (ushort)(1 << (managerList.Length - 1));
        }

        public override void Prepare(PrepareEventArgs e)
        {
            base.Prepare(e);
            // Resets the displayed level to the floor for the new meter setup.
            nextKeywords = timerHandle;
        }

        /// <summary>
        /// Number of LEDs, one per threshold: 14.
        /// </summary>
        public static int AttachTemplate
        {
            get { return managerList.Length; }
        }

        public override void ReplaceSymbol()
        {
            if (currentKeywords == null)
            {
                ((ControlTablePaneSite)parentData).ChangeDrive = 0;
                return;
            }

            double peakMeterLevel = timerHandle;
            double meteredClip = timerHandle;
            var meterArray = currentKeywords.MeterEntries;

            handlerAvailable = false;

            foreach (var x in meterArray)
            {
                double[] meters = MeterSlots.AddinLayout.DisconnectServer(x.MeterNum, x.MeterType);
                double meteredLevel;
                // NaN or non-positive readings count as the floor instead of reaching Log10.
                if (double.IsNaN(meters[0]) || meters[0] <= 0)
                    meteredLevel = timerHandle;
                else
                {
                    double sample = meters[0];
                    // Clamping to the threshold range keeps the log finite. A reading below the
                    // lowest threshold is nudged just under it, so it converts to slightly below
                    // -42 dB and counts zero thresholds instead of one.
                    if (sample < optionsInitialized)
                        sample = optionsInitialized - 1e-9;
                    else if (sample > childColor)
                        sample = childColor;
                    meteredLevel = 20 * Math.Log10(sample); // y' = 20*log10(y)
                }

                double clippedLevel;
                // The clip value is not clamped, so it can exceed 0 dB; InsertConnection then
                // returns 14 and the top bit is set.
                if (double.IsNaN(meters[1]) || meters[1] <= 0)
                    clippedLevel = timerHandle;
                else
                    clippedLevel = 20 * Math.Log10(meters[1]); // y' = 20*log10(y)

                peakMeterLevel = Math.Max(peakMeterLevel, meteredLevel);
                meteredClip = Math.Max(meteredClip, clippedLevel);
                // Once one meter reports overload, the remaining meters are not queried.
                if (!handlerAvailable)
                    handlerAvailable = MeterSlots.AddinLayout.AttachContext(x.MeterNum, x.MeterType);
            }

            // Now get time since last call
            long now = System.Diagnostics.Stopwatch.GetTimestamp();
            double timestep = (now - session) / (double)System.Diagnostics.Stopwatch.Frequency;
            session = now;

            // The direction of travel selects the rate from UncheckAddin, which is then scaled by
            // the elapsed seconds.
            bool posPeak = peakMeterLevel >= nextKeywords;
            double currentPeak = MeterSlots.ComponentProvider.UncheckAddin(posPeak, nextKeywords, activeContainer);

            currentPeak *= timestep;

            // Caps the step at the remaining distance in the direction of travel.
            if (posPeak)
                currentPeak = Math.Min(currentPeak, peakMeterLevel - nextKeywords);
            else
                currentPeak = Math.Max(currentPeak, peakMeterLevel - nextKeywords);

            nextKeywords += currentPeak;
            // Lights the n lowest LEDs, where n is the number of thresholds at or below the
            // displayed level. Example: -10 dB passes 8 thresholds, which gives 0x00FF.
            ushort lineBits = (ushort)((1 << InsertConnection(logInitialized, nextKeywords)) - 1);
            // The clip level lights a single LED, the highest threshold it reaches: -5 dB reaches
            // 10 thresholds and sets bit 9. Below -42 dB the index is -1 and nothing is added.
            int peakShelves = InsertConnection(logInitialized, meteredClip) - 1;

            if (peakShelves >= 0)
                lineBits |= (ushort)(1 << peakShelves);

            if (handlerAvailable)
                lineBits |= lineCollection;

            ((ControlTablePaneSite)parentData).ChangeDrive = lineBits;
        }
    }

    /// <summary>
    /// A tile that displays the lowest input level on inverted LEDs.
    /// </summary>
    public class ProcessResolverPaneSite : EmulatorEditorPaneSite
    {
        private const double timerHandle = 0; // dB

        /// <summary>
        /// Five thresholds, so only bits 0 to 4 follow the level.
        /// </summary>
        private static readonly double[] managerList = { -20d, -14d, -10d, -6d, -3d };

        public ProcessResolverPaneSite(string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, ControlTablePaneSite containerInstance)
            : base(childHandler, sessionPosition, idInstance, userDataAvailable, containerInstance, managerList)
        {
        }

        public static int AttachTemplate
        {
            get { return managerList.Length; }
        }

        public override void ReplaceSymbol()
        {

            if (currentKeywords == null)
            {
                ((ControlTablePaneSite)parentData).ChangeDrive = 0;
                return;
            }

            // Starting at 0 dB means that no entries, or only invalid readings, leave all five
            // thresholds passed and their LEDs on.
            double inputMeterMin = 0;
            var meterArray = currentKeywords.MeterEntries;

            foreach (var x in meterArray)
            {
                double input = MeterSlots.AddinLayout.AttachAssistant(x.MeterNum, x.MeterType);

                double inputDbValue;
                // NaN, non-positive readings and the exact reading 9 all count as 0 dB, so they
                // never lower the minimum.
                if (double.IsNaN(input) || input == 9d || input <= 0)
                    inputDbValue = 0;
                else
                    inputDbValue = 20 * Math.Log10(input); // y' = 20*log10(y)

                inputMeterMin = Math.Min(inputMeterMin, inputDbValue);
            }

            // Example: a minimum of -12 dB passes -20 and -14, giving 0b11; inverted, this becomes
            // 0xFFFC, so only the two lowest LEDs stay on and bits 5 to 15 are set as well.
            ushort focusBits = (ushort)((1 << InsertConnection(logInitialized, inputMeterMin)) - 1);
            focusBits = (ushort)~focusBits; // Invert, 1 = switch LED off
            ((ControlTablePaneSite)parentData).ChangeDrive = focusBits;
        }
    }

    /// <summary>
    /// A tile that displays the lowest input level on inverted LEDs.
    /// </summary>
    public class ProcessSetPaneSite : EmulatorEditorPaneSite
    {
        private const double timerHandle = 0; // dB

        private static readonly double[] managerList = { -20d, -14d, -10d, -6d, -3d };

        public ProcessSetPaneSite(string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, ControlTablePaneSite containerInstance)
            : base(childHandler, sessionPosition, idInstance, userDataAvailable, containerInstance, managerList)
        {
        }

        public static int AttachTemplate
        {
            get { return managerList.Length; }
        }

        /// <summary>
        /// Same computation as ProcessResolverPaneSite, except that a reading of 9 is converted to
        /// dB like any other positive value.
        /// </summary>
        public override void ReplaceSymbol()
        {
            if (currentKeywords == null)
            {
                ((ControlTablePaneSite)parentData).ChangeDrive = 0;
                return;
            }

            double inputMeterMin = 0;
            var meterArray = currentKeywords.MeterEntries;

            foreach (var x in meterArray)
            {
                double input = MeterSlots.AddinLayout.AttachAssistant(x.MeterNum, x.MeterType);

                double inputDbValue;
                if (double.IsNaN(input) || input <= 0)
                    inputDbValue = 0;
                else
                    inputDbValue = 20 * Math.Log10(input); // y' = 20*log10(y)

                inputMeterMin = Math.Min(inputMeterMin, inputDbValue);
            }

            // With no valid readings the minimum stays 0 dB, all five thresholds pass, and the
            // written mask is 0xFFE0.
            ushort focusBits = (ushort)((1 << InsertConnection(logInitialized, inputMeterMin)) - 1);
            focusBits = (ushort)~focusBits; // Invert, 1 = switch LED off
            ((ControlTablePaneSite)parentData).ChangeDrive = focusBits;
        }
    }
}
