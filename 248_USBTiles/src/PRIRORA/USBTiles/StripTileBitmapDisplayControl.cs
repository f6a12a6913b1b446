using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Laws;
using PRIRORA.UtilsLib;
using PRIRORA.DeviceManagement;
using LedStatus = PRIRORA.NetworkTypes.LedStatus;

namespace PRIRORA.USBTiles
{
    /// <summary>
    /// Implements the StripTileBitmapDisplayControl class
    /// </summary>
    public abstract class StripTileBitmapDisplayControl
        : SharedValueLegendTileBitmapDisplayControl
    {
        /// <summary>Font to be used on the second line of the standard 'path' display</summary>
        protected const TileBitmapDisplayFonts.FontList LegendFont = TileBitmapDisplayFonts.FontList.Medium;

        #region Display Bounds
        /// <summary>X coordinate for start of the path name in the first line of the display</summary>
        protected readonly int PathNameX;

        /// <summary>Y coordinate for start of the path name in the first line of the display</summary>
        protected readonly int PathNameY;

        /// <summary>Width of path name area</summary>
        protected readonly int PathNameWidth;

        /// <summary>Height of path name area</summary>
        protected readonly int PathNameHeight;

        /// <summary>X coordinate for start of the legend in the third line of the display</summary>
        protected readonly int LabelLegendX1;

        /// <summary>X coordinate for end of the legend in the third line of the display</summary>
        protected readonly int LabelLegendX2;

        /// <summary>Y coordinate for start of the legend in the third line of the display</summary>
        protected readonly int LabelLegendY;

        /// <summary>Width of legend area</summary>
        protected readonly int LabelLegendWidth;

        /// <summary>Height of legend area</summary>
        protected readonly int LabelLegendHeight;

        /// <summary>X coordinate for start of the pad lock area in the third line of the display</summary>
        protected readonly int PadLockX;

        /// <summary>Y coordinate for start of the pad lock area in the third line of the display</summary>
        protected readonly int PadlockY;

        /// <summary>X coordinate for start of the value legend in the fourth line of the display</summary>
        protected readonly int ValueLegendX;

        /// <summary>Y coordinate for start of the value legend in the fourth line of the display</summary>
        protected readonly int ValueLegendY;
        /// <summary>Width of value legend area</summary>
        protected readonly int ValueLegendWidth;

        /// <summary>Height of value legend area</summary>
        protected readonly int ValueLegendHeight;

        /// <summary>Half Width of value legend area</summary>
        protected readonly int ValueLegendHalfWidth;

        /// <summary>X coordinate for start of the bar graph in the first line of the display</summary>
        protected readonly int ValueBarGraphX;

        /// <summary>Y coordinate for start of the bar graph in the first line of the display</summary>
        protected readonly int ValueBarGraphY;

        /// <summary>Width of value bar graph area</summary>
        protected readonly int ValueBarGraphWidth;

        /// <summary>Height of value bar graph area</summary>
        protected readonly int ValueBarGraphHeight;

        /// <summary>Half Width of value bar graph area</summary>
        protected readonly int ValueBarGraphHalfWidth;
        #endregion

        #region Member Variables

        /// <summary>For solo bus assignments and associated solo bus type strings</summary>
        protected readonly string[] m_soloBusStrings = new string[2];
        /// <summary>Pathname string, e.g. Mic 1 or FXOut 5</summary>
        protected string m_pathName;
        /// <summary>Path format (mono, stereo, surround)</summary>
        protected string m_pathFormat;
        /// <summary>Path type (mix, bus or matrix)</summary>
        protected string m_pathType;
        /// <summary>String for the number of the path (e.g. 7 or 5.1)</summary>
        protected string m_pathNumber;

        /// <summary>Show label mode (bargraph or legend)</summary>
        protected PathLabelLcd m_showMode;
        /// <summary>Has the bargraph display been deallocated?</summary>
        protected bool m_dspDeallocated;
        /// <summary>Whether editing of this path is locked out</summary>
        protected bool m_isPathLocked;
        /// <summary>Whether recall of this object is inhibited</summary>
        protected bool m_recallProtected;
        /// <summary>Whether the control's path is active and referenced by the panel</summary>
        protected OutputValidity m_outputValid;
        /// <summary>Whether the path assigned to the encoder is valid</summary>
        protected OutputValidity m_faderGainOutputValid;
        /// <summary>Whether the LCD should display the gain or the numeric value of the fader as the legend</summary>
        protected bool m_flipToFader;
        /// <summary>The last legend that was set</summary>
        protected string m_lastLegend;
        /// <summary>Whether the faders are currently being queried</summary>
        protected bool m_inQueryFaderMode;

        #endregion //MemberVariables

        #region EncoderSubclass

        #region "Bargraph Displayer object"

        /// <summary>
        /// The bargraph displayer
        /// </summary>

        private BargraphDisplayer m_bargraphDisplayer;


        private readonly EventAssignerControl m_eventAssignerControlPathName;

        protected StripTileBitmapDisplayControl(Tile tile, string name, AssignerRegularity regularity, int regular, int index,
                                     TileBitmapDisplay tileBitmapDisplay)
            : base(name, regularity, regular, index, tileBitmapDisplay)
        {
            // This control does not track the recently moved state.
            ObserveRecentlyMovedState = false;

            #region Bitmap/Lcd Display Constants
            //Relative editing co-ords to be bar graph, name, legend (value width = name width)
            PathNameY = tileBitmapDisplay.Bitmap.OneQuarterHeight - 1;
            PathNameWidth = tileBitmapDisplay.Bitmap.Width;
            PathNameHeight = tileBitmapDisplay.Bitmap.HalfHeight;

            LabelLegendX1 = 0;
            LabelLegendX2 = tileBitmapDisplay.Bitmap.HalfWidth;
            // The legend line starts two rows below the three quarter line and is a quarter high
            // minus two rows, so it ends at the bottom edge. With a height of 32 it starts at row
            // 26 and is 6 rows high.
            LabelLegendY = tileBitmapDisplay.Bitmap.ThreeQuarterHeight + 2;
            LabelLegendWidth = tileBitmapDisplay.Bitmap.HalfWidth;
            LabelLegendHeight = tileBitmapDisplay.Bitmap.OneQuarterHeight - 2;

            PadLockX = 0;
            // The padlock is drawn one row below the top of the legend line.
            PadlockY = LabelLegendY + 1;


            ValueLegendY = tileBitmapDisplay.Bitmap.ThreeQuarterHeight + 2;
            ValueLegendWidth = tileBitmapDisplay.Bitmap.Width;
            ValueLegendHalfWidth = tileBitmapDisplay.Bitmap.HalfWidth;
            ValueLegendHeight = tileBitmapDisplay.Bitmap.OneQuarterHeight - 2;

            #region Bargraph Display

            #region Bargraph Display Constants

            ValueBarGraphY = 0;
            ValueBarGraphWidth = tileBitmapDisplay.Bitmap.Width;
            ValueBarGraphHalfWidth = tileBitmapDisplay.Bitmap.HalfWidth;

            //Live families: bar graph is 6 pixels high
            if (Options.Options.IsLiveFamily)
            {
                ValueBarGraphHeight = 6;

            }
                //Broadcast families: bar graph is 10 pixels high
            else if (Options.Options.IsBroadcastFamily)
            {
                ValueBarGraphHeight = 10;
            }
            else
            {
                PriroraAssert.Assert(false, "Unhandled product family.");
            }

            #endregion Bargraph Display Constants
            #endregion Bargraph Display


            #endregion Bitmap Display Bounds

            // Each sub-control is named by appending a suffix to this control's name and shares
            // its regularity and index, so it follows the same assignment.
            m_eventAssignerControlPathName = new EventAssignerControl(name + ".PathName", regularity, regular, index);
            m_eventAssignerControlPathName.DisplayChanged += PathName_DisplayChanged;
            m_eventAssignerControlPathName.PrepareChanged += PathName_PrepareChanged;
            tile.AddControl(m_eventAssignerControlPathName);

            var eventAssignerControlPathType = new EventAssignerControl(name + ".PathType", regularity, regular, index);
            eventAssignerControlPathType.PrepareChanged += PathType_PrepareChanged;
            eventAssignerControlPathType.DisplayChanged += PathType_DisplayChanged;
            tile.AddControl(eventAssignerControlPathType);

            var eventAssignerControlPathNumber = new EventAssignerControl(name + ".PathNumber", regularity, regular, index);
            eventAssignerControlPathNumber.PrepareChanged += PathNumber_PrepareChanged;
            eventAssignerControlPathNumber.DisplayChanged += PathNumber_DisplayChanged;
            tile.AddControl(eventAssignerControlPathNumber);

            var eventAssignerControlPathFormat = new EventAssignerControl(name + ".PathFormat", regularity, regular, index);
            eventAssignerControlPathFormat.DisplayChanged += PathFormat_DisplayChanged;
            eventAssignerControlPathFormat.PrepareChanged += PathFormat_PrepareChanged;
            tile.AddControl(eventAssignerControlPathFormat);

            var eventAssignerControlShowMode = new EventAssignerControl(name + ".ShowMode", regularity, regular, index);
            eventAssignerControlShowMode.DisplayChanged += ShowMode_DisplayChanged;
            tile.AddControl(eventAssignerControlShowMode);

            // The solo bus controls exist only on products with solo busses, so m_soloBusStrings
            // stays at its initial contents otherwise.
            if (Options.Options.HasSoloBussesAndChans)
            {
                var eventAssignerControlSoloBus1 = new EventAssignerControl(name + ".SoloBus1", regularity, regular, index);
                eventAssignerControlSoloBus1.DisplayChanged += SoloBus1_DisplayChanged;
                eventAssignerControlSoloBus1.PrepareChanged += SoloBus1_PrepareChanged;
                tile.AddControl(eventAssignerControlSoloBus1);

                var eventAssignerControlSoloBus2 = new EventAssignerControl(name + ".SoloBus2", regularity, regular, index);
                eventAssignerControlSoloBus2.DisplayChanged += SoloBus2_DisplayChanged;
                eventAssignerControlSoloBus2.PrepareChanged += SoloBus2_PrepareChanged;
                tile.AddControl(eventAssignerControlSoloBus2);
            }
            var eventAssignerControlDSPDeallocated = new EventAssignerControl(name + ".DSPDeallocated", regularity, regular, index);
            eventAssignerControlDSPDeallocated.PrepareChanged += DSPDeallocated_PrepareChanged;
            eventAssignerControlDSPDeallocated.DisplayChanged += DSPDeallocated_DisplayChanged;
            tile.AddControl(eventAssignerControlDSPDeallocated);

            var eventAssignerControlFlipToFader = new EventAssignerControl(name + ".FlipToFader", regularity, regular, index);
            eventAssignerControlFlipToFader.DisplayChanged += FlipToFader_DisplayChanged;
            tile.AddControl(eventAssignerControlFlipToFader);

            // This control is added to the tile after the controls feeding its strings.
            tile.AddControl(this); //Add the StripTileBitmapDisplayControl class to the tile

            if (Options.Options.HasPathLayerLock)
            {
                var eventAssignerControlIsPathLocked = new EventAssignerControl(name + ".IsPathLocked", regularity, regular, index);
                eventAssignerControlIsPathLocked.DisplayChanged += IsPathLocked_DisplayChanged;
                tile.AddControl(eventAssignerControlIsPathLocked);
            }

            var eventAssignerControlQueryFaders = new EventAssignerControl(name + ".QueryFaders", regularity, regular, index);
            eventAssignerControlQueryFaders.DisplayChanged += QueryFaders_DisplayChanged;
            tile.AddControl(eventAssignerControlQueryFaders);

            if (Options.Options.HasChannelNameOptionSetting)
            {
                // To update the pathname display if preferences are changed
                foreach (var channelNameOption in ChannelNameOptionHelper.PriorityOrder)
                {
                    var viewerControl = SystemSettingsViewer.TheSettingsViewer.CurrentChannelNameOptions[channelNameOption];
                    viewerControl.ValueChanged += SettingsViewerControl_ValueChanged;
                }
            }

            if (Options.Options.HasAutomationProtectFilter)
            {
                var eventAssignerControlPathSnapshotProtect = new EventAssignerControl(name + ".PathSnapshotProtect", regularity, regular, index);
                eventAssignerControlPathSnapshotProtect.DisplayChanged += PathSnapshotProtect_DisplayChanged;
                eventAssignerControlPathSnapshotProtect.PrepareChanged += PathSnapshotProtect_PrepareChanged;
                tile.AddControl(eventAssignerControlPathSnapshotProtect);
            }
        }
        private void IsPathLocked_DisplayChanged(object sender, ValueEventArgs e)
        {
            var args = e as LedValueEventArgs;
            if (args == null)
            {
                return;
            }
            // Any LED state other than Off counts as locked.
            m_isPathLocked = args.LedStatus != LedStatus.Off;
            DoDrawLegend();
        }

        private void SettingsViewerControl_ValueChanged(object sender, EventArgs e)
        {
            // Changing a channel name preference refreshes the path name display, so the name is
            // derived again with the new option order.
            m_eventAssignerControlPathName.RefreshDisplay();
        }

        /// <summary>
        /// Creates the bargraph displayer, which implements the IDisplaysLegendOrValue interface used by
        /// Encoders that are assigned to Paths and that have a bargraph LCD.
        /// </summary>
        public IDisplaysLegendOrValue AddBargraphDisplayer()
        {
            // Each call replaces the previous displayer, so only the most recent one keeps being
            // referenced here.
            m_bargraphDisplayer = new BargraphDisplayer(this);
            return m_bargraphDisplayer;
        }

        /// <summary>
        /// Implements a bargraph display driver
        /// </summary>
        public class BargraphDisplayer : IDisplaysLegendOrValue
        {
            private readonly StripTileBitmapDisplayControl m_stripTileBitmapDisplayControl;

            /// <summary>
            /// The law currently in use.
            /// </summary>
            protected ILaw m_law;
            /// <summary>The point at which zero should be drawn on the bargraph, or <c>null</c> if zero is not in the bargraph range</summary>
            protected int? m_zeroPos;
            /// <summary>Last known prepare args</summary>
            private PrepareEventArgs m_prepareEventArgs;

            public BargraphDisplayer(StripTileBitmapDisplayControl stripTileBitmapDisplayControl)
            {
                m_stripTileBitmapDisplayControl = stripTileBitmapDisplayControl;
            }

            private TileBitmapDisplay BitmapDisplay
            {
                get { return m_stripTileBitmapDisplayControl.BitmapDisplay; }
            }

            private int X
            {
                get { return m_stripTileBitmapDisplayControl.ValueBarGraphX; }
            }

            private int Y
            {
                get { return m_stripTileBitmapDisplayControl.ValueBarGraphY; }
            }

            private int Width
            {
                get { return m_stripTileBitmapDisplayControl.ValueBarGraphWidth; }
            }

            private int Height
            {
                get { return m_stripTileBitmapDisplayControl.ValueBarGraphHeight; }
            }
            private int HalfWidth
            {
                get { return m_stripTileBitmapDisplayControl.ValueBarGraphHalfWidth; }
            }

            void IDisplaysLegendOrValue.DisplayPrepareData(PrepareEventArgs args)
            {
                // Only invalid output is handled here: the bar area is blanked. Valid prepare data
                // is picked up lazily by DisplayValue.
                if (args.OutputValid != OutputValidity.OutputValid)
                {
                    var bitmap = BitmapDisplay.Bitmap;
                    if (bitmap != null)
                    {
                        bitmap.FillRectangle(TileBitmap.OffBrush, X, Y, Width, Height);
                        BitmapDisplay.Send();
                    }
                }
            }

            private void SetLaw(PrepareEventArgs args)
            {
                if (args != null)
                {
                    // A clone is stored only when the arguments differ, so later comparisons run
                    // against a private copy that the caller cannot change afterwards.
                    if (m_prepareEventArgs == null || !m_prepareEventArgs.Equals(args))
                    {
                        m_prepareEventArgs = (PrepareEventArgs)args.Clone();
                    }

                    // The zero mark is reset before the new law is built, so a range that no
                    // longer spans zero draws no stale zero mark.
                    m_zeroPos = null;
                    m_law = LawBuilder.MakeMeALaw(m_prepareEventArgs, 1);

                    RealPrepareEventArgs real = m_prepareEventArgs as RealPrepareEventArgs;
                    if (real != null && real.TravelMin <= 0 && real.TravelMax >= 0)
                    {
                        // The law maps the real value 0 to a control position from 0 to 1, which
                        // is scaled to a pixel column. With a width of 100 and a position of 0.5
                        // the zero mark sits at column 49. It is set only for real ranges whose
                        // travel spans zero, so it stays null otherwise.
                        m_zeroPos = (int)(m_law.FunctionToControl(0) * (m_stripTileBitmapDisplayControl.ValueLegendWidth - 1));
                    }
                }
            }

            void IDisplaysLegendOrValue.DisplayValue(ValueDisplayStringGenerator valueDisplayStringGenerator, ValueEventArgs valueObject, PrepareEventArgs args, bool valueShowsModifiedIndicator)
            {
                var bitmap = BitmapDisplay.Bitmap;
                // The law is rebuilt only when the prepare arguments change, which keeps the law
                // work off the path of frequent value updates.
                if (args != null && !args.Equals(m_prepareEventArgs))
                {
                    SetLaw(args);
                }
                // Nothing is drawn until prepare data has arrived and the output is valid, because
                // the law and the bar type both come from that data.
                if (bitmap == null || m_prepareEventArgs == null || m_prepareEventArgs.OutputValid != OutputValidity.OutputValid)
                {
                    return;
                }
                // The bar area is cleared first, so a shorter bar, or a value type that draws
                // nothing, leaves no old pixels behind.
                bitmap.ClearArea(X, Y, Width, Height);
                RealValueEventArgs realValueEventArgs = valueObject as RealValueEventArgs;
                if (realValueEventArgs != null) //Bar graph populated
                {
                    if (m_law != null)
                    {
                        double controlPosition = m_law.FunctionToControl(realValueEventArgs.RealValue);
                        // Display types not listed here leave the bar area cleared but still send
                        // it.
                        switch (m_prepareEventArgs.DisplayAs) //Draw the type of bargraph requested by the path assigner
                        {
                            case DisplayAs.DisplayAsGain:
                            case DisplayAs.DisplayAsAnalogueLevel:
                            case DisplayAs.DisplayAsDbFS:
                            case DisplayAs.DisplayAsDelay:
                            case DisplayAs.DisplayAsFreq:
                            case DisplayAs.DisplayAsPercentRatio:
                                // Scaling by width minus one keeps the bar inside the last column.
                                // A control position of 1.0 on a 100 pixel bar gives a length of
                                // 99.
                                int barLength = (int)(controlPosition * (m_stripTileBitmapDisplayControl.ValueBarGraphWidth - 1));
                                bitmap.DrawGainBar(barLength, m_zeroPos, X, Y, Width, Height);
                                break;
                            case DisplayAs.DisplayAsPanLeftRight:
                            case DisplayAs.DisplayAsPanFrontRear:
                                int panLength = (int)(controlPosition * (m_stripTileBitmapDisplayControl.ValueBarGraphWidth - 1));
                                bitmap.DrawPannerBar(panLength, m_zeroPos, X, Y, Width, Height);
                                break;
                            case DisplayAs.DisplayAsPanWidth:
                            case DisplayAs.DisplayAsPanDepth:
                            {
                                // Abs is taken before the integer cast and the result is doubled,
                                // so the bar width is always even and the bar stays centred. With
                                // a Width of 100 and a control position of 0.75: (0.75 - 0.5) * 98
                                // = 24.5, cast to 24, giving 48.
                                int width = (int)Math.Abs((controlPosition - 0.5) * (Width - 2)) * 2;
                                // A negative real value draws the width bar inverted, while its
                                // length comes only from the distance of the control position from
                                // the centre.
                                bool isInverted = realValueEventArgs.RealValue < 0;
                                bitmap.DrawPannerWidthBar(width, isInverted, X, Y + 1, Width, Height - 2);
                                break;
                            }
                            case DisplayAs.DisplayAsPanDivergence:
                            {
                                // One pixel at each side is left out of the usable width, matching
                                // the Y + 1 and Height - 2 inset used when the bar is drawn.
                                int halfwidth = Width - 2;
                                // Halving, casting and then doubling keeps the width even. With a
                                // Width of 100 and a control position of 0.5: 0.5 * 98 / 2 = 24.5,
                                // cast to 24, giving 48.
                                int width = (int)(controlPosition * halfwidth / 2) * 2;
                                bitmap.DrawPannerWidthBar(width, false, X, Y + 1, Width, Height - 2);
                                break;
                            }
                        }


                    }
                }
                else
                {
                    // Values that are not real can still drive the bar as individual LED ring
                    // segments plus a centre segment.
                    DawLedRingValueEventArgs dawLedRingValueEventArgs = valueObject as DawLedRingValueEventArgs;
                    if (dawLedRingValueEventArgs != null) //Individual Segments display
                    {
                        List<bool> individualLedStates = dawLedRingValueEventArgs.GetIndividualLedStates();
                        bool isMidPointIlluminated = dawLedRingValueEventArgs.CentreLedState;
                        bitmap.DrawIndividualSegmentsBar(individualLedStates, isMidPointIlluminated, X, Y, Width, Height);
                    }
                }

                // The bitmap is sent even when nothing was drawn, so the cleared area still
                // reaches the display.
                BitmapDisplay.Send();
            }
        }
        #endregion //"Bargraph Displayer object"

        private void QueryFaders_DisplayChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs args = e as LedValueEventArgs;

            if (args == null)
            {
                return;
            }
            bool fadersQueried = (args.LedStatus != PRIRORA.NetworkTypes.LedStatus.Off);
            // A redraw happens only when the query state actually changes.
            if (m_inQueryFaderMode != fadersQueried)
            {
                m_inQueryFaderMode = fadersQueried;
                DoDrawLegend();
            }
        }

        /// <summary>
        /// Whether the bottom line of the display is drawn inverted, i.e. while the faders are queried
        /// or the display is flipped to the fader.
        /// </summary>
        /// <value>True: draw the bottom line of the display inverted</value>
        protected bool InvertBottomLineOfDisplay
        {
            // The bottom line is inverted while faders are queried or while the line is flipped to
            // the fader.
            get { return m_inQueryFaderMode || m_flipToFader; }
        }
        #endregion //EncoderSubclass

        #region Event Driven Functions

        /// <summary>
        /// Change the outputValid member if we're showing the gain value on the lcd bottom row.
        /// </summary>
        /// <param name="args">The arguments of this preparation event</param>
        public override void Prepare(PrepareEventArgs args)
        {
            if (args == null)
                return;
            //Update the status of the pathname for text inversion.
            m_faderGainOutputValid = args.OutputValid;
            // While flipped to the fader, the fader's validity is only recorded here. It is copied
            // into m_outputValid when the flip is released.
            if (!m_flipToFader)
            {
                m_outputValid = m_faderGainOutputValid;
                DoDrawLegend();
            }
        }

        /// <summary>
        /// Path Type is a String value - e.g. Mix (Mix bus, Matrix or I Bus)
        /// </summary>
        private void PathType_PrepareChanged(object sender, PrepareEventArgs e)
        {
            m_pathType = string.Empty;
            // The string is cleared on every prepare. When the output is valid, the redraw waits
            // for the display event that brings the new text. When it is not valid, the line is
            // redrawn at once without it.
            if (e != null && e.OutputValid == OutputValidity.OutputValid)
            {
                return;
            }
            DoDrawLegend();
        }

        /// <summary>
        /// PathNumber is a String value - e.g. 1 or 5.1
        /// </summary>
        private void PathNumber_PrepareChanged(object sender, PrepareEventArgs e)
        {
            m_pathNumber = string.Empty;
            if (e != null && e.OutputValid == OutputValidity.OutputValid)
            {
                return;
            }
            DoDrawLegend();
        }

        /// <summary>
        /// Path format is a string (e.g. Mono/Stereo/Surround)
        /// </summary>
        private void PathFormat_PrepareChanged(object sender, PrepareEventArgs e)
        {
            m_pathFormat = string.Empty;
            if (e != null && e.OutputValid == OutputValidity.OutputValid)
            {
                return;
            }
            DoDrawLegend();
        }

        /// <summary>
        /// A path has changed
        /// </summary>
        private void PathName_PrepareChanged(object sender, PrepareEventArgs e)
        {
            // As with the other path strings, the name is cleared and, for a valid output, left to
            // be refilled by its display event. Otherwise the blank name is shown straight away.
            m_pathName = string.Empty;

            if (e != null && e.OutputValid == OutputValidity.OutputValid)
            {
                return;
            }

            DisplayPathName();
        }

        /// <summary>
        /// Display the path name, by setting the legend in the topmost line of the lcd display
        /// </summary>
        protected abstract void DisplayPathName();

        /// <summary>
        /// Solo Type 1 prepare function
        /// </summary>
        private void SoloBus1_PrepareChanged(object sender, PrepareEventArgs e)
        {
            m_soloBusStrings[0] = string.Empty;
            if (e != null && e.OutputValid == OutputValidity.OutputValid)
            {
                return;
            }
            DoDrawLegend();
        }

        /// <summary>
        /// Solo Type 2 prepare function
        /// </summary>
        private void SoloBus2_PrepareChanged(object sender, PrepareEventArgs e)
        {
            m_soloBusStrings[1] = string.Empty;
            if (e != null && e.OutputValid == OutputValidity.OutputValid)
            {
                return;
            }
            DoDrawLegend();
        }

        /// <summary>
        /// DSP deallocated prepare function
        /// </summary>
        private void DSPDeallocated_PrepareChanged(object sender, PrepareEventArgs e)
        {
            // Only an invalid output resets the deallocated flag. A valid output keeps it until a
            // display event sets it.
            if (e != null && e.OutputValid != OutputValidity.OutputValid)
            {
                m_dspDeallocated = false;
                DisplayPathName();
            }
        }

        /// <summary>
        /// The Recall Protection state has changed
        /// </summary>
        private void PathSnapshotProtect_PrepareChanged(object sender, PrepareEventArgs e)
        {
            // Only an invalid output resets the recall protection flag. A valid output keeps it
            // until a display event sets it.
            if (e != null && e.OutputValid != OutputValidity.OutputValid)
            {
                m_recallProtected = false;
                DoDrawLegend();
            }
        }

        #region Display

        /// <summary>
        /// Stores the legend to fit the bottom line of the display and redraws the legend.
        /// </summary>
        protected override void DrawLegend(PrepareEventArgs args)
        {
            // The validity taken from these arguments is what DoDrawLegend renders with.
            m_outputValid = args.OutputValid;
            if ((args.Legends != null) && (args.Legends.Length >= 1))
            {
                // The legend kept is the one that fits the value legend area in LegendFont.
                m_lastLegend = FindStringToFit(new List<string>(args.Legends), ValueLegendX, ValueLegendY,
                                               ValueLegendWidth, ValueLegendHeight, LegendFont, true);
            }
            else
            {
                m_lastLegend = string.Empty;
            }

            // Invalid output blanks the value line before the redraw, so no old value is left
            // visible.
            if (m_outputValid == OutputValidity.OutputInvalid)
            {
                //Blank the value legend area
                BitmapDisplay.Bitmap.FillRectangle(TileBitmap.OffBrush, ValueLegendX, ValueLegendY, ValueLegendWidth, ValueLegendHeight);
                BitmapDisplay.Send();
            }

            DoDrawLegend();
        }

        /// <summary>
        /// Redraws the legend lines of the display.
        /// </summary>
        protected abstract void DoDrawLegend();

        /// <summary>
        /// Draws the value string on the bottom line of the display.
        /// </summary>
        protected override void DrawValueString(string valueString)
        {
            TileBitmap bitmap = BitmapDisplay.Bitmap;
            if (bitmap == null)
            {
                return;
            }
            // The value string is drawn centred in the value legend area, inverted in the query
            // and flip states.
            bool invert = InvertBottomLineOfDisplay;
            bitmap.DrawString(valueString, ValueLegendX, ValueLegendY, ValueLegendWidth, ValueLegendHeight, LegendFont, false, StringAlignment.Center, StringAlignment.Center, false, invert);
            BitmapDisplay.Send();
        }

        #endregion Display

        /// <summary>
        /// Path name is the name of the channel that is assigned to the encoder. Can be represented as a
        /// DisplayValueType or a long/short name.
        /// </summary>
        private void PathName_DisplayChanged(object sender, EventArgs e)
        {
            ChannelNameOptionDisplayValueEventArgs cnodveArgs = e as ChannelNameOptionDisplayValueEventArgs;
            if (cnodveArgs != null)
            {
                string cnodString = DisplayUtils.DisplayStrings.ChannelNameOptionPriorityStack.GetChannelNameOptionDerivedString(cnodveArgs);
                if (cnodString != null)
                {
                    // The format suffix is added after a space only when it is not empty. A null
                    // derived string leaves the current name unchanged.
                    m_pathName = cnodveArgs.FormatCompString.Length > 0 ? cnodString + @" " + cnodveArgs.FormatCompString : cnodString;
                    DisplayPathName();
                }
            }
            else
            {
                NameDisplayValueEventArgs nameArgs = e as NameDisplayValueEventArgs;
                if (nameArgs != null)
                {
                    var args = nameArgs;
                    // The format suffix is added after a space only when it is not empty.
                    string name = args.FormatCompString.Length > 0 ? args.LongName + @" " + args.FormatCompString : args.LongName;
                    if (name != null)
                    {
                        m_pathName = name;
                        DisplayPathName();
                    }
                }
            }
        }

        /// <summary>
        /// Deallocated status. The display event informs the path whether the bargraph display has been
        /// deallocated.
        /// </summary>
        private void DSPDeallocated_DisplayChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs args = e as LedValueEventArgs;

            if (args != null)
            {
                // Only the On LED state counts as deallocated. Every other state clears the flag.
                m_dspDeallocated = (args.LedStatus == PRIRORA.NetworkTypes.LedStatus.On);
                DisplayPathName();
            }
        }

        /// <summary>
        /// Path Type is a string value - e.g. Mix (Mix bus, Matrix or I Bus)
        /// </summary>
        private void PathType_DisplayChanged(object sender, ValueEventArgs e)
        {
            StringListValueEventArgs args = e as StringListValueEventArgs;

            if (args == null)
            {
                return;
            }
            // The longest string of the list is the one kept as the path type.
            m_pathType = args.LongestString();
            DoDrawLegend();
        }

        /// <summary>
        /// Show label mode (bargraph or legend) - The show label has been changed
        /// </summary>
        private void ShowMode_DisplayChanged(object sender, ValueEventArgs e)
        {
            EnumValueEventArgs<PathLabelLcd> args = e as EnumValueEventArgs<PathLabelLcd>;

            if (args == null)
            {
                return;
            }
            m_showMode = args.EnumValue;
            DoDrawLegend();
        }

        /// <summary>
        /// PathNumber is a String value - e.g. 1 or 5.1
        /// </summary>
        private void PathNumber_DisplayChanged(object sender, ValueEventArgs e)
        {
            TextValueEventArgs args = e as TextValueEventArgs;

            if (args == null)
            {
                return;
            }
            m_pathNumber = args.TxtValue;
            DoDrawLegend();
        }

        /// <summary>
        /// Path format is a string (e.g. Mono/Stereo/Surround)
        /// </summary>
        private void PathFormat_DisplayChanged(object sender, ValueEventArgs e)
        {
            TextValueEventArgs args = e as TextValueEventArgs;

            if (args == null)
            {
                return;
            }
            m_pathFormat = args.TxtValue;
            DoDrawLegend();
        }

        #region Solo Display

        /// <summary>
        /// Solo Bus Type 1 display enable function
        /// </summary>
        private void SoloBus1_DisplayChanged(object sender, ValueEventArgs e)
        {
            Solo_DisplayChanged(1, e);
        }

        /// <summary>
        /// Solo Bus Type 2 display enable function
        /// </summary>
        private void SoloBus2_DisplayChanged(object sender, ValueEventArgs e)
        {
            Solo_DisplayChanged(2, e);
        }

        /// <summary>
        /// Stores the display string for the solo feed point of the first or second solo bus
        /// (e.g. "SA:" followed by the two character feed name), or clears it when no feed point is set.
        /// </summary>
        /// <param name="solo1Solo2">1 for the first solo bus, 2 for the second</param>
        /// <param name="e">the event arguments</param>
        private void Solo_DisplayChanged(int solo1Solo2, ValueEventArgs e)
        {
            EnumValueEventArgs<PathMainSoloFeedPoint> args = e as EnumValueEventArgs<PathMainSoloFeedPoint>;

            if (args == null)
            {
                return;
            }
            // Only the values 1 and 2 are valid here, because the string array holds exactly two
            // entries.
            if (args.EnumValue == PathMainSoloFeedPoint.NoFeed)
            {
                //No feed point is assigned, so clear the solo string.
                m_soloBusStrings[solo1Solo2 - 1] = string.Empty;
            }
            else
            {
                // The bus number, 1 or 2, is made zero based both for the array index and for the
                // letter offset.
                solo1Solo2--;
                // The zero based index is added to 'A', so solo bus 1 becomes "SA:" and solo bus 2
                // becomes "SB:", followed by the two character feed name.
                m_soloBusStrings[solo1Solo2] = @"S" + ((char)(@"A".ToCharArray()[0] + (byte)solo1Solo2)).ToString(CultureInfo.InvariantCulture) +
                                              @":" + SoloFeedNames.TwoCharDisplayName(args.EnumValue);
            }
            DoDrawLegend();
        }

        /// <summary>
        /// Flip to Fader enable function
        /// </summary>
        private void FlipToFader_DisplayChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs args = e as LedValueEventArgs;

            if (args == null)
            {
                return;
            }
            bool flip = (args.LedStatus == PRIRORA.NetworkTypes.LedStatus.On);
            // A redraw happens only on a real change of flip state, so repeated identical LED
            // states cause no redraws.
            if (flip != m_flipToFader)
            {
                m_flipToFader = flip;
                //If we're displaying the gain value, updated m_OutputValid state.
                if (!m_flipToFader)
                {
                    // On leaving fader flip, the validity last recorded by Prepare is restored,
                    // because it may have changed while flipped.
                    m_outputValid = m_faderGainOutputValid;
                }
                DoDrawLegend();
            }
        }

        #endregion //Solo Display

        /// <summary>
        /// Recall Protection state change - DisplayChanged event
        /// </summary>
        private void PathSnapshotProtect_DisplayChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs args = e as LedValueEventArgs;

            if (args == null)
            {
                return;
            }
            m_recallProtected = (args.LedStatus == PRIRORA.NetworkTypes.LedStatus.On);
            DoDrawLegend();
        }

        #endregion //Event Driven Functions

    }
}
