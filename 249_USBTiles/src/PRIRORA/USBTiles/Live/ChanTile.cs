/*
 * Builds the controls of one twelve-strip channel tile in a console bay and registers its test
 * functions. The constructor first has the base class fill the tile's hardware arrays: mono LED
 * words, RGB LEDs, LCD bitmaps, push switches, encoders and faders. It then binds fixed slots of
 * those arrays to assigner controls. Each control is keyed by a name, a regularity (per strip or
 * per bay), a strip or bay number and an instance index. Strip numbers are derived from the bay so
 * that each bay's twelve strips get their own range. FillTileValueEventArgs reports that same bay
 * and strip range, and AddTestFunctions registers matching functions with the TestMode singleton.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.Utils;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement;
using PRIRORA.DeviceManagement.AssignerControls;
using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.NetworkTypes;
using Switch = PRIRORA.DeviceManagement.AssignerControls.PressModesAssignerControlCreator.Modes;

namespace PRIRORA.USBTiles.Live
{
    /// <summary>
    /// A channel tile built for one bay: twelve strips of switches, encoder, fader, LCD and meters,
    /// plus a side section of bay-wide switches, flags and displays.
    /// </summary>
    public class ChanTile : LiveTile
    {
        /// <summary>
        /// Shared trace source, written to only when FillTileValueEventArgs cannot resolve this
        /// tile's bay.
        /// </summary>
        private static readonly SeverityTraceSource m_log = new SeverityTraceSource("ChanTile");

        public const int TypeId = 1;

        /*
         * Chan Tile has 12 strips, 5 banks, a layer, a menu, and user/call/other switches
         */
        private const int NumStrips = 12;
        /// <summary>
        /// The seven side LCDs follow the twelve strip LCDs: index 12 is the menu display, 13 the
        /// layer display and 14 to 18 the five bank displays.
        /// </summary>
        private const int NumSideLcdBitmapDisplays = 7;
        /// <summary>
        /// The per-strip loops below step their switch and LED offsets by this same stride of 8,
        /// written as a literal.
        /// </summary>
        private const int NumSwitchesPerStrip = 8;
        private const int NumSideSwitches = 15;
        private const int NumSideDisplaySwitches = 7;
        private const int NumBanks = 5;

        /// <summary>
        /// Holds three meter blocks of 16 words each, starting at 0 (signal), 16 (gate) and 32
        /// (comp). Each block fills its first twelve words, one per strip.
        /// </summary>
        private const int MonoLedWordsCount = 48;
        /// <summary>
        /// RGB LED map used below: 0 to 95 are strip LEDs (8 per strip), 96 to 110 side switches,
        /// 128 to 139 faders, 140 to 146 flags and 147 to 158 encoders.
        /// </summary>
        private const int RgbLedsCount = 160;
        /// <summary>
        /// Switch map used below: 0 to 95 are strip switches (8 per strip), 96 to 110 side switches
        /// and 112 to 123 encoder push switches.
        /// </summary>
        private const int SwitchesCount = 125;

        /// <summary>
        /// bayRegular must lie in the AssignerRegularity.PerBay range. Per-bay controls use it
        /// directly, and per-strip controls use the strip base derived from it.
        /// </summary>
        public ChanTile(int tileId, TileManager tileManager, int bayRegular)
            : base(tileId, TileType.LiveChannel, tileManager, 0.8 /* width */, 1 /*height*/, 0.88
                /* Maximum Depth (front of tile to furthest extent of monitor) */)
        {
            // MonoLedWords
            int offset = MonoLedWordsCount;

            // Each count passed to the Add calls must exceed the highest index the controls below
            // read from that array, or the indexing would run out of range.
            AddMonoLedWords(offset);

            // RGB LEDs
            offset = RgbLedsCount;
            AddRgbLeds(offset);

            // LCD Bitmaps - one per strip plus the side displays
            offset = NumStrips + NumSideLcdBitmapDisplays;
            // 12 strip LCDs plus 7 side LCDs gives 19 displays.
            AddLcdBitmapDisplays(offset);

            // Switches
            offset = SwitchesCount;
            AddSwitches(offset);

            // Encoders
            offset = NumStrips;
            // One encoder per strip; m_encoderDeltas and m_encoderTouches are indexed by strip
            // number 0 to 11 below.
            AddEncoders(offset);

            // Faders
            offset = NumStrips;
            // One fader per strip; m_faderTouches and m_faderControllers are indexed by strip
            // number 0 to 11 below.
            AddFaders(offset);

            // Strip regulars are numbered from 1 across the whole console, twelve per bay, so this
            // tile's strips run from bayToken to bayToken + 11. For example, the bay two above
            // AssignerRegularity.PerBay.Min() gets 2 * 12 + 1 = 25, which gives strips 25 to 36.
            // FillTileValueEventArgs and AddTestFunctions repeat this formula and must stay in
            // step with it.
            int bayToken = (bayRegular - AssignerRegularity.PerBay.Min()) * NumStrips + 1;
            // The menu display sits on LCD 12, the first side display after the twelve strip LCDs,
            // and is registered once per bay.
            MenuTileBitmapDisplayControl menuTileBitmapDisplayControl =
                new MenuTileBitmapDisplayControl(this, "ChanTile.Side.Menu.BitmapDisplay", AssignerRegularity.PerBay,
                    bayRegular, 0, m_lcdBitmapDisplays[NumStrips], true);
            // Splits the single menu display into twelve per-strip views. The FP button labels,
            // the FP group label and the encoder position controls of each strip all write through
            // that strip's view.
            MultiStripMenuTileBitmapDisplayControlWrapper multiStripMenuTileBitmapDisplayControlWrapper =
                new MultiStripMenuTileBitmapDisplayControlWrapper(NumStrips, menuTileBitmapDisplayControl);

            // Each per-strip loop starts these at its slot within strip 0's block of 8 and adds 8
            // per strip. For example, the Select switch of strip 2 uses switch 3 + 16 = 19 and LED
            // 4 + 16 = 20.
            int switchesOffset = 0;
            int rgbLedsOffset = 0;

            // Set up the FP push switches
            // -----------------------------------------
            for(int index = 0; index < NumStrips; ++index)
            {
                //Push Switches Adding Top Left FP
                AddPressModesAssignerControlCreator(
                    new PressModesAssignerControlCreator(
                        this, "ChanTile.Strip.TopLeftFPSwitch", AssignerRegularity.PerStrip,
                        index + bayToken, 0,
                        m_pushSwitches[switchesOffset], m_rgbLeds[rgbLedsOffset],
                        Switch.SinglePress,
                        LedAssignerOutputHandler.Flags.None,
                        PressModesAssignerControlCreator.DelayTime.MediumDelay,
                        null));

                // Push Switch Label
                IMenuTileBitmapDisplayControl menuTileLcdDisplay =
                    multiStripMenuTileBitmapDisplayControlWrapper.GetStripWrapperControl(index);
                // The label shares the strip number and instance 0 with its switch, and is told
                // which corner of the strip's menu view it occupies.
                AddControl(
                    new FPButtonLabelAssignerControl("ChanTile.Strip.TopLeftFPSwitch.Label", AssignerRegularity.PerStrip,
                        index + bayToken, 0, menuTileLcdDisplay, FPButtonLabelAssignerControl.Location.TopLeft
                    ));

                // Moves to the same slot in the next strip's block of 8; strip 11's top-left
                // switch ends at 88.
                switchesOffset += 8;
                rgbLedsOffset += 8;
            }


            // From this slot on, a strip's LED index is one above its switch index. Only the
            // top-left switch shares slot 0 for both.
            switchesOffset = 1;
            rgbLedsOffset = 2;

            // Set up the FP push switches
            // -----------------------------------------
            for(int index = 0; index < NumStrips; ++index)
            {
                //Push Switches Adding Bot Left FP
                AddPressModesAssignerControlCreator(
                    new PressModesAssignerControlCreator(
                        this, "ChanTile.Strip.BottomLeftFPSwitch", AssignerRegularity.PerStrip,
                        index + bayToken, 0,
                        m_pushSwitches[switchesOffset], m_rgbLeds[rgbLedsOffset],
                        Switch.SinglePress,
                        LedAssignerOutputHandler.Flags.None,
                        PressModesAssignerControlCreator.DelayTime.MediumDelay,
                        null));

                // Push Switch Label
                IMenuTileBitmapDisplayControl menuTileLcdDisplay =
                    multiStripMenuTileBitmapDisplayControlWrapper.GetStripWrapperControl(index);
                // Bottom-left label on the same per-strip menu view as the top-left label.
                AddControl(
                    new FPButtonLabelAssignerControl("ChanTile.Strip.BottomLeftFPSwitch.Label", AssignerRegularity.PerStrip,
                        index + bayToken, 0, menuTileLcdDisplay, FPButtonLabelAssignerControl.Location.BottomLeft
                    ));

                switchesOffset += 8;
                rgbLedsOffset += 8;
            }


            // Bottom-right switch uses slot 2 and LED slot 3 of each strip's block.
            switchesOffset = 2;
            rgbLedsOffset = 3;

            // Set up the FP push switches
            // -----------------------------------------
            for(int index = 0; index < NumStrips; ++index)
            {
                //Push Switches Adding Bot Right FP
                AddPressModesAssignerControlCreator(
                    new PressModesAssignerControlCreator(
                        this, "ChanTile.Strip.BottomRightFPSwitch", AssignerRegularity.PerStrip,
                        index + bayToken, 0,
                        m_pushSwitches[switchesOffset], m_rgbLeds[rgbLedsOffset],
                        Switch.SinglePress,
                        LedAssignerOutputHandler.Flags.None,
                        PressModesAssignerControlCreator.DelayTime.MediumDelay,
                        null));

                // Push Switch Label
                IMenuTileBitmapDisplayControl menuTileLcdDisplay =
                    multiStripMenuTileBitmapDisplayControlWrapper.GetStripWrapperControl(index);
                // Bottom-right label on the same per-strip menu view.
                AddControl(
                    new FPButtonLabelAssignerControl("ChanTile.Strip.BottomRightFPSwitch.Label", AssignerRegularity.PerStrip,
                        index + bayToken, 0, menuTileLcdDisplay, FPButtonLabelAssignerControl.Location.BottomRight
                    ));

                switchesOffset += 8;
                rgbLedsOffset += 8;
            }
            // Adds one FP group label per strip with no switch or LED. It writes to the same
            // per-strip menu view as the three button labels.
            for(int index = 0; index < NumStrips; ++index)
            {
                IMenuTileBitmapDisplayControl menuTileLcdDisplay =
                    multiStripMenuTileBitmapDisplayControlWrapper.GetStripWrapperControl(index);
                AddControl(
                    new FPGroupLabelAssignerControl("ChanTile.Strip.FPLabel", AssignerRegularity.PerStrip,
                        index + bayToken, 0, menuTileLcdDisplay));
            }


            // Select switch uses slot 3 and LED slot 4. Strip 11's Select switch is 88 + 3 = 91
            // with LED 92.
            switchesOffset = 3;
            rgbLedsOffset = 4;

            // Set up the Select switches
            // -----------------------------------------
            for(int index = 0; index < NumStrips; ++index)
            {
                AddPressModesAssignerControlCreator(
                    new PressModesAssignerControlCreator(
                        this, "ChanTile.Strip.SelectSwitch", AssignerRegularity.PerStrip,
                        index + bayToken, 0,
                        m_pushSwitches[switchesOffset], m_rgbLeds[rgbLedsOffset],
                        Switch.SinglePress,
                        LedAssignerOutputHandler.Flags.None,
                        PressModesAssignerControlCreator.DelayTime.MediumDelay,
                        null));

                // Stride of 8, keeping each Select switch inside its strip's block.
                switchesOffset += 8;
                rgbLedsOffset += 8;
            }


            // Solo switch uses slot 4 and LED slot 5 of each strip's block.
            switchesOffset = 4;
            rgbLedsOffset = 5;

            // Set up the Solo switches
            // -----------------------------------------
            for(int index = 0; index < NumStrips; ++index)
            {
                // Solo is a single-press switch with the medium delay, like the FP and Select
                // switches.
                AddPressModesAssignerControlCreator(
                    new PressModesAssignerControlCreator(
                        this, "ChanTile.Strip.SoloSwitch", AssignerRegularity.PerStrip,
                        index + bayToken, 0,
                        m_pushSwitches[switchesOffset], m_rgbLeds[rgbLedsOffset],
                        Switch.SinglePress,
                        LedAssignerOutputHandler.Flags.None,
                        PressModesAssignerControlCreator.DelayTime.MediumDelay,
                        null));

                switchesOffset += 8;
                rgbLedsOffset += 8;
            }


            // Q switch uses slot 5 and LED slot 6 of each strip's block.
            switchesOffset = 5;
            rgbLedsOffset = 6;

            // Set up the Q switches
            // -----------------------------------------
            for(int index = 0; index < NumStrips; ++index)
            {
                // The Q switch is the only per-strip switch created in press-and-hold mode; all
                // the others here use SinglePress.
                AddPressModesAssignerControlCreator(
                    new PressModesAssignerControlCreator(
                        this, "ChanTile.Strip.QSwitch", AssignerRegularity.PerStrip,
                        index + bayToken, 0,
                        m_pushSwitches[switchesOffset], m_rgbLeds[rgbLedsOffset],
                        Switch.PressHold,
                        LedAssignerOutputHandler.Flags.None,
                        PressModesAssignerControlCreator.DelayTime.MediumDelay,
                        null));

                switchesOffset += 8;
                rgbLedsOffset += 8;
            }


            // Mute switch uses slot 6 and LED slot 7. Strip 11's Mute is switch 94 with LED 95,
            // the last strip LED before the side section at 96.
            switchesOffset = 6;
            rgbLedsOffset = 7;

            // Set up the Mute switches
            // -----------------------------------------
            for(int index = 0; index < NumStrips; ++index)
            {
                // Mute is single press with the medium delay.
                AddPressModesAssignerControlCreator(
                    new PressModesAssignerControlCreator(
                        this, "ChanTile.Strip.MuteSwitch", AssignerRegularity.PerStrip,
                        index + bayToken, 0,
                        m_pushSwitches[switchesOffset], m_rgbLeds[rgbLedsOffset],
                        Switch.SinglePress,
                        LedAssignerOutputHandler.Flags.None,
                        PressModesAssignerControlCreator.DelayTime.MediumDelay,
                        null));

                switchesOffset += 8;
                rgbLedsOffset += 8;
            }


            //lcdStripBitmap pane - shared across assigners
            StripTileBitmapDisplayControl[] stripLcdBitmapDisplayControls = new StripTileBitmapDisplayControl[NumStrips];
            // Each strip's bargraph displayer is created here and later handed to that strip's
            // encoder position control. This loop must therefore run before the encoder loop, or
            // flagDisplayer[r] would still be null there.
            IDisplaysLegendOrValue[] flagDisplayer = new IDisplaysLegendOrValue[NumStrips];
            for(int index = 0; index < NumStrips; ++index)
            {
                // Strip LCD index equals the strip index, so strips use LCDs 0 to 11 and the
                // menu's LCD 12 is left alone.
                stripLcdBitmapDisplayControls[index] =
                    new LiveStripLcdBitmapDisplayControl(this, "ChanTile.Strip.BitmapDisplay", AssignerRegularity.PerStrip,
                        index + bayToken, 0,
                        m_lcdBitmapDisplays[index]);
                // The bargraph displayer is obtained from the strip's LCD control, so both draw on
                // the same display.
                flagDisplayer[index] = stripLcdBitmapDisplayControls[index].AddBargraphDisplayer();
            }


            // Encoder push switches run from 112 to 123 and encoder LEDs from 147 to 158. Both are
            // advanced by post-increment once per strip rather than by the stride of 8.
            switchesOffset = 112;
            rgbLedsOffset = 147;

            // Set up the knobs and faders
            // --------------------------------------
            for (int r = 0; r < NumStrips; ++r)
            {
                // The encoder's push switch is registered under the same strip number as its
                // position and touch controls.
                AddPressModesAssignerControlCreator(
                    new PressModesAssignerControlCreator(
                        this, "ChanTile.Strip.Encoder.Switch", AssignerRegularity.PerStrip,
                        r + bayToken, 0,
                        m_pushSwitches[switchesOffset++],
                        null /* no LED for this one - used as a bypass Switch */,
                        Switch.SinglePress,
                        LedAssignerOutputHandler.Flags.None,
                        PressModesAssignerControlCreator.DelayTime.MediumDelay,
                        null));

                IMenuTileBitmapDisplayControl menuTileLcdDisplay =
                    multiStripMenuTileBitmapDisplayControlWrapper.GetStripWrapperControl(r);
                // Kept in a local so the touch control created next can be linked to it.
                EncoderPositionAssignerControl encoderPositionAssignerControl;
                // The position control shows its value on two displayers: the strip's view of the
                // menu display and the bargraph on the strip's own LCD.
                AddControl(
                    encoderPositionAssignerControl =
                        new EncoderPositionAssignerControl(
                            "ChanTile.Strip.Encoder.Position", AssignerRegularity.PerStrip,
                            r + bayToken, 0,
                            m_encoderDeltas[r], // encoder pulse counter
                            m_rgbLeds[rgbLedsOffset++],
                            new IDisplaysLegendOrValue[2] { menuTileLcdDisplay, flagDisplayer[r] },
                            null, false, false, false, false, 1d));
                // The touch control takes the position control built just above, so the position
                // control must be created first.
                AddControl(
                    new EncoderTouchAssignerControl(
                        "ChanTile.Strip.Encoder.Touch", AssignerRegularity.PerStrip,
                        r + bayToken, 0, m_encoderTouches[r],
                        encoderPositionAssignerControl));
            }

            // 16 * 8 = 128, so fader LEDs run from 128 to 139. That is just above the side switch
            // LEDs and below the flag LEDs at 140.
            rgbLedsOffset = 16 * 8;
            for(int r = 0; r < NumStrips; ++r)
            {
                // Fader touch and position are separate controls on the same strip number and
                // instance 0.
                AddControl(
                    new FaderTouchAssignerControl(
                        "ChanTile.Strip.Fader.Touch", AssignerRegularity.PerStrip,
                        r + bayToken, 0,
                        m_faderTouches[r]));
                // The fader position drives one LED and shows its value on the strip LCD control
                // itself, not on the bargraph displayer the encoder uses.
                AddControl(
                    new FaderPositionAssignerControl("ChanTile.Strip.Fader.Position", AssignerRegularity.PerStrip,
                        r + bayToken, 0,
                        m_faderControllers[r],
                        new List<TileLed> { m_rgbLeds[rgbLedsOffset++] },
                        new List<IDisplaysLegendOrValue> { stripLcdBitmapDisplayControls[r] },
                        null, null));
            }


            // Walks through the mono LED words in three blocks. The signal block uses words 0 to
            // 11 before the skip of 4.
            int meterOffset = 0;
            // Add Strip meters
            for(int index = 0; index < NumStrips; ++index)
            {
                // Each meter wraps one mono LED word in a segmented meter sized from its static
                // meter description's segment count.
                MeterAssignerControl signalMeter = new SignalMeterAssignerControl("ChanTile.Strip.Meter.Signal", AssignerRegularity.PerStrip,
                    index + bayToken, 0,
                    s_signalMeter,
                    new SegmentedMeterMonoLedWord(s_signalMeter.Segments, false, m_monoLedWords[meterOffset++])
                    );
                AddControl(signalMeter);
            }

            // 12 + 4 = 16, so the gate meters take words 16 to 27.
            meterOffset += 4;
            for(int index = 0; index < NumStrips; ++index)
            {
                // Gate meter built like the signal meter, but its SegmentedMeterMonoLedWord is
                // given true where the signal meter's is given false.
                MeterAssignerControl gateMeter = new GateMeterAssignerControl("ChanTile.Strip.Meter.Gate", AssignerRegularity.PerStrip,
                    index + bayToken, 0,
                    s_gateMeter,
                     new SegmentedMeterMonoLedWord(s_gateMeter.Segments, true, m_monoLedWords[meterOffset++])
                    );
                AddControl(gateMeter);
            }

            // 28 + 4 = 32, so the comp meters take words 32 to 43. That is within the 48 words
            // allocated.
            meterOffset += 4;
            for(int index = 0; index < NumStrips; ++index)
            {
                // Comp meter built the same way as the gate meter, with the same true flag.
                MeterAssignerControl compMeter = new CompMeterAssignerControl("ChanTile.Strip.Meter.Comp", AssignerRegularity.PerStrip,
                    index + bayToken, 0,
                    s_compMeter,
                     new SegmentedMeterMonoLedWord(s_compMeter.Segments, true, m_monoLedWords[meterOffset++])
                    );
                AddControl(compMeter);
            }


            // Side switches and their LEDs share indices, starting at 96. The ten named switches
            // take 96 to 105 and the five call switches 106 to 110. These are per-bay controls, so
            // they use bayRegular directly. The two assignable-mode switches are press-and-hold
            // with the short delay.
            switchesOffset = 96;
            rgbLedsOffset = 96;

            // -----------------------------------------
            // Set up the chan tile switches
            // -----------------------------------------
            AddPressModesAssignerControlCreator(
                new PressModesAssignerControlCreator(
                    this, "ChanTile.Side.AssignableModeUpSwitch", AssignerRegularity.PerBay, bayRegular, 0,
                    m_pushSwitches[switchesOffset++], m_rgbLeds[rgbLedsOffset++],
                    Switch.PressHold,
                    LedAssignerOutputHandler.Flags.None,
                    PressModesAssignerControlCreator.DelayTime.ShortDelay,
                    null));
            AddPressModesAssignerControlCreator(
                new PressModesAssignerControlCreator(
                    this, "ChanTile.Side.AssignableModeDownSwitch", AssignerRegularity.PerBay, bayRegular, 0,
                    m_pushSwitches[switchesOffset++], m_rgbLeds[rgbLedsOffset++],
                    Switch.PressHold,
                    LedAssignerOutputHandler.Flags.None,
                    PressModesAssignerControlCreator.DelayTime.ShortDelay,
                    null));
            // Menu switch is switch and LED 98.
            AddPressModesAssignerControlCreator(
                new PressModesAssignerControlCreator(
                    this, "ChanTile.Side.MenuSwitch", AssignerRegularity.PerBay, bayRegular, 0,
                    m_pushSwitches[switchesOffset++], m_rgbLeds[rgbLedsOffset++],
                    Switch.SinglePress,
                    LedAssignerOutputHandler.Flags.None,
                    PressModesAssignerControlCreator.DelayTime.MediumDelay,
                    null));
            AddPressModesAssignerControlCreator(
                new PressModesAssignerControlCreator(
                    this, "ChanTile.Side.EnterSwitch", AssignerRegularity.PerBay, bayRegular, 0,
                    m_pushSwitches[switchesOffset++], m_rgbLeds[rgbLedsOffset++],
                    Switch.SinglePress,
                    LedAssignerOutputHandler.Flags.None,
                    PressModesAssignerControlCreator.DelayTime.MediumDelay,
                    null));
            AddPressModesAssignerControlCreator(
                new PressModesAssignerControlCreator(
                    this, "ChanTile.Side.UserSwitch", AssignerRegularity.PerBay, bayRegular, 0,
                    m_pushSwitches[switchesOffset++], m_rgbLeds[rgbLedsOffset++],
                    Switch.SinglePress,
                    LedAssignerOutputHandler.Flags.None,
                    PressModesAssignerControlCreator.DelayTime.MediumDelay,
                    null));
            // Flip is press-and-hold, as are Screen, Swap and the call switches below.
            AddPressModesAssignerControlCreator(
                new PressModesAssignerControlCreator(
                    this, "ChanTile.Side.FlipSwitch", AssignerRegularity.PerBay, bayRegular, 0,
                    m_pushSwitches[switchesOffset++], m_rgbLeds[rgbLedsOffset++],
                    Switch.PressHold,
                    LedAssignerOutputHandler.Flags.None,
                    PressModesAssignerControlCreator.DelayTime.MediumDelay,
                    null));
            AddPressModesAssignerControlCreator(
                new PressModesAssignerControlCreator(
                    this, "ChanTile.Side.LayerUpSwitch", AssignerRegularity.PerBay, bayRegular, 0,
                    m_pushSwitches[switchesOffset++], m_rgbLeds[rgbLedsOffset++],
                    Switch.SinglePress,
                    LedAssignerOutputHandler.Flags.None,
                    PressModesAssignerControlCreator.DelayTime.MediumDelay,
                    null));
            // Layer up and down take switches and LEDs 102 and 103.
            AddPressModesAssignerControlCreator(
                new PressModesAssignerControlCreator(
                    this, "ChanTile.Side.LayerDownSwitch", AssignerRegularity.PerBay, bayRegular, 0,
                    m_pushSwitches[switchesOffset++], m_rgbLeds[rgbLedsOffset++],
                    Switch.SinglePress,
                    LedAssignerOutputHandler.Flags.None,
                    PressModesAssignerControlCreator.DelayTime.MediumDelay,
                    null));
            AddPressModesAssignerControlCreator(
                new PressModesAssignerControlCreator(
                    this, "ChanTile.Side.ScreenSwitch", AssignerRegularity.PerBay, bayRegular, 0,
                    m_pushSwitches[switchesOffset++], m_rgbLeds[rgbLedsOffset++],
                    Switch.PressHold,
                    LedAssignerOutputHandler.Flags.None,
                    PressModesAssignerControlCreator.DelayTime.MediumDelay,
                    null));
            AddPressModesAssignerControlCreator(
                new PressModesAssignerControlCreator(
                    this, "ChanTile.Side.SwapSwitch", AssignerRegularity.PerBay, bayRegular, 0,
                    m_pushSwitches[switchesOffset++], m_rgbLeds[rgbLedsOffset++],
                    Switch.PressHold,
                    LedAssignerOutputHandler.Flags.None,
                    PressModesAssignerControlCreator.DelayTime.MediumDelay,
                    null));
            // The five call switches share one name and are told apart by instance index 1 to 5,
            // taking switches and LEDs 106 to 110.
            for(int index = 1; index <= 5; ++index)
            {
                AddPressModesAssignerControlCreator(
                    new PressModesAssignerControlCreator(
                        this, "ChanTile.Side.CallSwitch", AssignerRegularity.PerBay, bayRegular, index,
                        m_pushSwitches[switchesOffset++], m_rgbLeds[rgbLedsOffset++],
                        Switch.PressHold,
                        LedAssignerOutputHandler.Flags.None,
                        PressModesAssignerControlCreator.DelayTime.MediumDelay,
                        null));
            }

            // Set up the Chan tile flags and side displays
            // -----------------------------------------
            // A single Led per flag
            rgbLedsOffset = 140;
            // The flags take LEDs 140 (menu), 141 (layer) and 142 to 146 (banks 1 to 5). The layer
            // display takes LCD 13 and the bank displays LCDs 14 to 18.
            int lcdBitmapDisplaysOffset = 13; /* Skip the strip and menu displays */
            // The menu and layer flags are plain LED controls with instance 0 and no switch.
            AddControl(new LedAssignerControl
                ("ChanTile.Side.Menu.Flag", AssignerRegularity.PerBay, bayRegular, 0,
                    m_rgbLeds[rgbLedsOffset++], LedAssignerOutputHandler.Flags.None));
            AddControl(new LedAssignerControl
                ("ChanTile.Side.Layer.Flag", AssignerRegularity.PerBay, bayRegular, 0,
                    m_rgbLeds[rgbLedsOffset++], LedAssignerOutputHandler.Flags.None));
            // Takes LCD 13 and advances the offset to 14 for the first bank display.
            AddControl(
                new LayerTileBitmapDisplayControl
                    ("ChanTile.Side.Layer.BitmapDisplay", AssignerRegularity.PerBay, bayRegular, 0,
                        m_lcdBitmapDisplays[lcdBitmapDisplaysOffset++]));

            // Bank flags and displays
            for(int index = 1; index <= 5; ++index)
            {
                // The flag LED and the bank display advance together per bank. Bank 1 gets LED 142
                // and LCD 14; bank 5 gets LED 146 and LCD 18.
                AddControl(new LedAssignerControl
                    ("ChanTile.Side.Bank.Flag", AssignerRegularity.PerBay, bayRegular, index,
                        m_rgbLeds[rgbLedsOffset++], LedAssignerOutputHandler.Flags.None));
                AddControl(
                    new BankTileBitmapDisplayControl
                    (this, "ChanTile.Side.Bank.BitmapDisplay", AssignerRegularity.PerBay, bayRegular,
                        index, m_lcdBitmapDisplays[lcdBitmapDisplaysOffset++]));
            }

            // Test functions are registered last, using the same bay number and strip base as the
            // controls above.
            AddTestFunctions(bayRegular);
        }

        /// <summary>
        /// Returns the channel-specific subtype so that the cast in FillTileValueEventArgs succeeds
        /// for arguments created here.
        /// </summary>
        protected override TileValueEventArgs CreateTileValueEventArgs()
        {
            return new ChanTileValueEventArgs();
        }

        /// <summary>
        /// Fills the base fields first, then adds the bay and strip range of this tile.
        /// </summary>
        protected override void FillTileValueEventArgs(TileValueEventArgs tvea)
        {
            base.FillTileValueEventArgs(tvea);
            // Arguments of any other subtype keep only what the base class filled in.
            ChanTileValueEventArgs ltvea = tvea as ChanTileValueEventArgs;
            if(ltvea != null)
            {
                // Resolves the bay from the hardware configuration store by tile ID, not from the
                // constructor's bayRegular argument.
                var barayRegular = ConsoleHardwareConfigStore.GetBayRegularFromTileId(TileId);
                if(barayRegular.HasValue)
                {
                    ltvea.BayRegular = barayRegular.Value;
                    // Zero-based position of the bay within the PerBay range.
                    int bayIndex = barayRegular.Value - AssignerRegularity.PerBay.Min();
                    ltvea.NumStrips = NumStrips;
                    // Same formula as bayToken in the constructor. For example, bay index 1 gives
                    // 1 * 12 + 1 = 13, so this tile reports strips 13 to 24.
                    ltvea.StripOffset = bayIndex * NumStrips + 1;
                }
                else
                {
                    // BayRegular, NumStrips and StripOffset are left as they were, and the tile ID
                    // is logged as four hex digits.
                    m_log.TraceEvent(TraceEventType.Error, 0, "FillTileValueEventArgs: Failed to fill in info as cannot find bay regular for tile ID 0x{0:x4}", TileId);
                }
            }
        }

        /// <summary>
        /// Registers test functions for each strip and for the side section with the process-wide
        /// TestMode instance. It is called once at the end of the constructor.
        /// </summary>
        private void AddTestFunctions(int bayRegular)
        {
            // Same strip base as bayToken in the constructor; the two must stay equal for the
            // tests to address this tile's strips.
            int baseStripToken = (bayRegular - AssignerRegularity.PerBay.Min()) * NumStrips + 1;

            TestMode testMode = Singleton<TestMode>.Instance;

            // Add Strip test functions
            for (int strip = 0; strip < NumStrips; ++strip)
            {
                // Six push-switch tests per strip, passed offsets 0 to 5 as the instance argument.
                for (int offset = 0; offset < 6; ++offset)
                {
                    testMode.AddFunction(new TestPushSwitchFunction("ChanTile.TestPushSwitchFunction",
                        AssignerRegularity.PerStrip, strip + baseStripToken, offset));
                }
                // The Select switch test is given one extra LED and instance 0.
                testMode.AddFunction(new TestPushSwitchFunctionWithExtraLeds(
                    "ChanTile.TestSelectSwitchFunction",
                    AssignerRegularity.PerStrip, strip + baseStripToken, 0, 1));
                // One encoder-and-flag test per strip, instance 0.
                testMode.AddFunction(new TestEncoderAndFlagFunction("ChanTile.TestEncoderFunction",
                    AssignerRegularity.PerStrip, strip + baseStripToken, 0, true, true));
                // One fader-and-meters test per strip. It receives m_liveStripSections from the
                // base class.
                testMode.AddFunction(new TestFaderAndMetersFunction("ChanTile.TestFaderFunction",
                    AssignerRegularity.PerStrip, strip + baseStripToken, 0, m_liveStripSections, true));
            }

            // Add chan test functions
            for (int offset = 0; offset < 8; ++offset)
            {
                // Eight per-bay push-switch tests, passed offsets 0 to 7 as the instance argument.
                testMode.AddFunction(new TestPushSwitchFunction("ChanTile.TestSidePushSwitchFunction",
                    AssignerRegularity.PerBay, bayRegular, offset));
            }
            // Seven side-display switch tests, indices 0 to 6, each given two extra LEDs. The
            // count matches NumSideDisplaySwitches.
            for (int index = 0; index < 7; ++index)
            {
                testMode.AddFunction(new TestPushSwitchFunctionWithExtraLeds(
                    "ChanTile.TestSideDisplaySwitchFunction",
                    AssignerRegularity.PerBay, bayRegular, index, 2));
            }  
        }
    }
}
