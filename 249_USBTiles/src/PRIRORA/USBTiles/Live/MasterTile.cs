/*
 * Builds the control model for one master tile. The constructor first asks the LiveTile base to
 * allocate pools of mono LED words, RGB LEDs, an LCD bitmap display, push switches, encoders,
 * faders and DACs. It then binds named assigner controls to fixed slots in those pools, and
 * registers test-mode functions last through ProcessStore. The tile type decides what exists:
 * expander tiles skip the LED, display, encoder and fader pools and every slot binding except the
 * power status controls. After construction, SetStripLightsGlobalIntensity drives the DAC outputs.
 */
#region Using Directives
using PRIRORA.DeviceManagement;
using PRIRORA.DeviceManagement.AssignerControls;
using PRIRORA.NetworkTypes;
using System;
using PRIRORA.DeviceManagement.IO;
using PRIRORA.DeviceManagement.IO.Faders;
using PRIRORA.UtilsLib;
#endregion // Using Directives

namespace PRIRORA.USBTiles.Live
{
    public class MasterTile : LiveTile
    {
        #region Constants

        public const int L500TypeId = 2;
        public const int L300TypeId = 4;
        public const int LiveExpanderTypeId = 5;
        public const int L200TypeId = 6;
        public const int L100TypeId = 7;
        public const int L450TypeId = 9;
        public const int LiveMiscFuncTypeId = 8; //MiscFunc code in firmware
        public const int L650TypeId = 10;

        private const Int32 handlerInstance = 4;
        private const Int32 categoryCollection = 2;
        private const Int32 fontHeader = 52;
        private const Int32 namesList = 8;
        private const Int32 captionLength = 57;
        private const Int32 parentVariable = 3;
        private const Int32 rootNames = 2;
        private const Int32 currentSession = 1;
        /// <summary>
        /// Value 34: the number of mono LED words allocated, and also the first switch and LED slot
        /// of the solo output select group.
        /// </summary>
        private const Int32 activeReason = 34;
        /// <summary>
        /// Evaluates to 12; it is the last menu switch group, and the focus buttons start at this
        /// slot.
        /// </summary>
        private const Int32 versionInitialized = (UInt16)4u * 3;
        private const Int32 optionsDisposed = (Int32)5u * 2;
        private const Int32 propStoreHandle = 2;
        private const Int32 keywordsAvailable = 2 * 1;
        /// <summary>
        /// Evaluates to 3; a constant initializer may refer to a constant declared later in the
        /// class.
        /// </summary>
        private const Int32 childTimer = nameAvailable + keywordsAvailable;
        /// <summary>
        /// Value 1: the first group or number in several loops below, and the count of LCD bitmap
        /// displays.
        /// </summary>
        private const Int32 nameAvailable = 1 * 1;
        private const Int32 currentWindow = 2;

        #endregion

        #region Construction

        /// <summary>
        /// The binding code below indexes the pools with hard-coded slots. Every Add* count must
        /// therefore cover the highest slot used, for example RGB LED 63 and mono LED word 33, or
        /// construction fails with an index error.
        /// </summary>
        public MasterTile(Int32 tileId, TileType tileType, TileManager tileManager)
            : base(tileId, tileType, tileManager, 0.8, 1.0, 0.88)
        {
            // An expander tile gets switches, plus DACs and power status controls when its type
            // has them, but none of the named switch, LED, encoder, fader or meter controls.
            var isMobile = tileType == TileType.LiveExpander;

            if (!isMobile)
            {
                // 34 words give slots 0..33; the highest used is the second comp meter at 2*2*8 +
                // 1 = 33.
                AddMonoLedWords(activeReason);

                // 64 LEDs give slots 0..63; the automation flag uses 63, the highest.
                AddRgbLeds(64);
                AddLcdBitmapDisplays(nameAvailable);
            }

            // 61 switches give slots 0..60; the last used by the named controls is the Solo2
            // encoder switch at 57 + 3 = 60.
            var pushSwitchesNeeded = 61;
            if (TileType.HasPowerStatusSwitches())
            {
                // Adds 11, giving 72 switches, so slots 69 and 70 used by the power status
                // controls below exist.
                pushSwitchesNeeded += (UInt16)3u + (UInt16)3u + (UInt16)3u + (UInt16)2u;
            }

            AddSwitches(pushSwitchesNeeded);

            if (!isMobile)
            {
                AddEncoders(4);
                AddFaders(keywordsAvailable);
            }

            if (TileType.HasStripLights())
            {
                // Called under the same HasStripLights check that SetStripLightsGlobalIntensity
                // makes before it walks m_dacOutputs.
                AddDacs(nameAvailable, keywordsAvailable);
            }

            // Power Status Control Indicators
            var pushSwitchIndex = 69;
            if (TileType.HasPowerStatusSwitches())
            {
                // Two controls share one name and differ by instance 0 and 1. They take switch
                // slots 69 and 70, and this loop also runs for expander tiles.
                for (var i = 0; i < 2; i++)
                {
                    var sswName = TileType.ToDescription() + ".Switch.DCOKStatus";
                    var dcOkSw = new TileSwitchAssignerControl(sswName, AssignerRegularity.PerConsole, 0, i, m_pushSwitches[pushSwitchIndex++]);
                    AddPsuStatusControl(dcOkSw);
                }
            }

           
            if (!isMobile)
            {   
                // From here each section resets pushSwitchIndex and rgbLedIndex together, so
                // within a section a switch and its LED share the same slot number.
                pushSwitchIndex = 0;
                var rgbLedIndex = 0;

                // Menu Switches
                for (Int32 group = nameAvailable; group <= versionInitialized; group++)
                {
                    // Groups 1..12 take switch and LED slots 0..11, and the group number tells the
                    // menu switches apart under one shared name.
                    var mutePbac = new PressModesAssignerControlCreator(this, "MasterTile.MenuSwitch", AssignerRegularity.PerConsole, 0, group, m_pushSwitches[pushSwitchIndex++], m_rgbLeds[rgbLedIndex++], PressModesAssignerControlCreator.Modes.SinglePress);
                    
                    AddPressModesAssignerControlCreator(mutePbac);
                }

                // Focus buttons follow at 12: call 12, solo 13, Q 14, mute 15. The mute line reads
                // the index without incrementing because the section ends there.
                pushSwitchIndex = rgbLedIndex = versionInitialized;

                // Focus Buttons
                var focusCallPsdc = new PressModesAssignerControlCreator(this, "MasterTile.Focus.CallSwitch", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[pushSwitchIndex++], m_rgbLeds[rgbLedIndex++], PressModesAssignerControlCreator.Modes.DoubleTap);
                var focusSoloPsdc = new PressModesAssignerControlCreator(this, "MasterTile.Focus.SoloSwitch", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[pushSwitchIndex++], m_rgbLeds[rgbLedIndex++], PressModesAssignerControlCreator.Modes.SinglePress);
                var focusQPsdc = new PressModesAssignerControlCreator(this, "MasterTile.Focus.QSwitch", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[pushSwitchIndex++], m_rgbLeds[rgbLedIndex++], PressModesAssignerControlCreator.Modes.PressHold);
                var focusMutePsdc = new PressModesAssignerControlCreator(this, "MasterTile.Focus.MuteSwitch", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[pushSwitchIndex], m_rgbLeds[rgbLedIndex], PressModesAssignerControlCreator.Modes.SinglePress);

                AddPressModesAssignerControlCreator(focusCallPsdc);
                AddPressModesAssignerControlCreator(focusSoloPsdc);
                AddPressModesAssignerControlCreator(focusQPsdc);
                AddPressModesAssignerControlCreator(focusMutePsdc);

                // Talkback1/2
                pushSwitchIndex = rgbLedIndex = 32;
                // Talkback1 and Talkback2 take slots 32 and 33; the loop number goes into the name
                // while the group stays 0.
                for (Int32 g = nameAvailable; g <= keywordsAvailable; g++)
                {
                    var outPbac = new PressModesAssignerControlCreator(this, "MasterTile.Talkback" + g + ".OutSwitch", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[pushSwitchIndex++], m_rgbLeds[rgbLedIndex++], PressModesAssignerControlCreator.Modes.SinglePress);
                    
                    AddPressModesAssignerControlCreator(outPbac);
                }

                // Solo1/2
                pushSwitchIndex = rgbLedIndex = 16;
                // Solo1 and Solo2 clear switches take slots 16 and 17.
                for (Int32 g = nameAvailable; g <= keywordsAvailable; g++)
                {
                    var clearPbac = new PressModesAssignerControlCreator(this, "MasterTile.Solo" + g + ".ClearSwitch", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[pushSwitchIndex++], m_rgbLeds[rgbLedIndex++], PressModesAssignerControlCreator.Modes.SinglePress);
                    
                    AddPressModesAssignerControlCreator(clearPbac);
                }

                // Three output select switches, groups 1..3, take slots 34..36.
                pushSwitchIndex = rgbLedIndex = activeReason;
                for (Int32 group = nameAvailable; group <= 3; group++)
                {
                    var selectPsc = new PressModesAssignerControlCreator(this, "MasterTile.Solo.OutputSelectSwitch", AssignerRegularity.PerConsole, 0, group, m_pushSwitches[pushSwitchIndex++], m_rgbLeds[rgbLedIndex++], PressModesAssignerControlCreator.Modes.SinglePress);
                    
                    AddPressModesAssignerControlCreator(selectPsc);
                }

                pushSwitchIndex= rgbLedIndex = 40;
                // Solo1 and Solo2 select switches take slots 40 and 41.
                for (Int32 g = nameAvailable; g <= keywordsAvailable; g++)
                {
                    var selectPbac = new PressModesAssignerControlCreator(this, "MasterTile.Solo" + g + ".SelectSwitch", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[pushSwitchIndex++], m_rgbLeds[rgbLedIndex++], PressModesAssignerControlCreator.Modes.SinglePress);
                    
                    AddPressModesAssignerControlCreator(selectPbac);
                }

                // Entries are bound in list order to consecutive slots starting at 18, so New gets
                // 18 and Go gets 29. Inserting or reordering an entry shifts every later binding.
                var mainGroupTuples = new TupleList<String, PressModesAssignerControlCreator.Modes>();
                mainGroupTuples.Add("MasterTile.Automation.NewSwitch", PressModesAssignerControlCreator.Modes.SinglePress);
                mainGroupTuples.Add("MasterTile.Automation.PrevSwitch", PressModesAssignerControlCreator.Modes.SinglePress);
                mainGroupTuples.Add("MasterTile.Automation.AutoSwitch", PressModesAssignerControlCreator.Modes.SinglePress);
                mainGroupTuples.Add("MasterTile.Automation.HomeSwitch", PressModesAssignerControlCreator.Modes.SinglePress);
                mainGroupTuples.Add("MasterTile.Automation.StoreSwitch", PressModesAssignerControlCreator.Modes.SinglePress);
                mainGroupTuples.Add("MasterTile.Automation.UndoSwitch", PressModesAssignerControlCreator.Modes.SinglePress);
                mainGroupTuples.Add("MasterTile.Automation.GroupSwitch", PressModesAssignerControlCreator.Modes.PressHold);
                mainGroupTuples.Add("MasterTile.Automation.AbsSwitch", PressModesAssignerControlCreator.Modes.SinglePress);
                mainGroupTuples.Add("MasterTile.Automation.RelSwitch", PressModesAssignerControlCreator.Modes.SinglePress);
                mainGroupTuples.Add("MasterTile.Automation.UpSwitch", PressModesAssignerControlCreator.Modes.SinglePress);
                mainGroupTuples.Add("MasterTile.Automation.DownSwitch", PressModesAssignerControlCreator.Modes.SinglePress);
                mainGroupTuples.Add("MasterTile.Automation.GoSwitch", PressModesAssignerControlCreator.Modes.SinglePress);

                // Main Group
                pushSwitchIndex = rgbLedIndex = 18;
                foreach(var tuple in mainGroupTuples)
                {
                    var psdc = new PressModesAssignerControlCreator(this, tuple.Item1, AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[pushSwitchIndex++], m_rgbLeds[rgbLedIndex++], tuple.Item2);
                    AddPressModesAssignerControlCreator(psdc);
                }

                // Main
                pushSwitchIndex = rgbLedIndex = 42;
                // The main buttons take slots 42..45 in the same layout as the focus buttons, but
                // the main call switch uses PressHold where the focus call uses DoubleTap.
                var callPsdc = new PressModesAssignerControlCreator(this, "MasterTile.Main.CallSwitch", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[pushSwitchIndex++], m_rgbLeds[rgbLedIndex++], PressModesAssignerControlCreator.Modes.PressHold);
                var soloPbac = new PressModesAssignerControlCreator(this, "MasterTile.Main.SoloSwitch", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[pushSwitchIndex++], m_rgbLeds[rgbLedIndex++], PressModesAssignerControlCreator.Modes.SinglePress);
                var qPsdc = new PressModesAssignerControlCreator(this, "MasterTile.Main.QSwitch", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[pushSwitchIndex++], m_rgbLeds[rgbLedIndex++], PressModesAssignerControlCreator.Modes.PressHold);
                var mutePsdc = new PressModesAssignerControlCreator(this, "MasterTile.Main.MuteSwitch", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[pushSwitchIndex], m_rgbLeds[rgbLedIndex], PressModesAssignerControlCreator.Modes.SinglePress);

                AddPressModesAssignerControlCreator(callPsdc);
                AddPressModesAssignerControlCreator(soloPbac);
                AddPressModesAssignerControlCreator(qPsdc);
                AddPressModesAssignerControlCreator(mutePsdc);

                // Mute Mode
                pushSwitchIndex = rgbLedIndex = 47;
                // Slot 47 is taken here, which is why the mute user loop below steps over it.
                var muteModePsdc = new PressModesAssignerControlCreator(this, "MasterTile.MuteUserModeSwitch", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[pushSwitchIndex], m_rgbLeds[rgbLedIndex], PressModesAssignerControlCreator.Modes.SinglePress);

                AddPressModesAssignerControlCreator(muteModePsdc);

                // Mute User
                pushSwitchIndex = rgbLedIndex = 46;
                // Trace: user 1 takes slot 46, and the extra increment then skips 47, so users
                // 2..9 take 48..55. For user 10 the switch carries on at 56 while the LED index
                // jumps to 30.
                for (Int32 g = nameAvailable; g <= 10; g++)
                {
                    if (g == 10)
                    {
                        // Only the LED is redirected; the switch slot stays sequential.
                        rgbLedIndex = 15 * 2;
                    }

                    var mutePbac = new PressModesAssignerControlCreator(this, "MasterTile.MuteUserSwitch", AssignerRegularity.PerConsole, 0, g, m_pushSwitches[pushSwitchIndex++], m_rgbLeds[rgbLedIndex++], PressModesAssignerControlCreator.Modes.PressHold);
                    
                    AddPressModesAssignerControlCreator(mutePbac);

                    // On 15th column, ButFlash 7 is repeated as first switch in next row
                    if (g == nameAvailable)
                    {
                        pushSwitchIndex++;
                        rgbLedIndex++;
                    }
                }

                pushSwitchIndex = rgbLedIndex = captionLength;
                var soloString = "Solo";
                var talkbackString = "Talkback";
                // Four prefixes built from the constants give Talkback1, Talkback2, Solo1 and
                // Solo2. Their array position selects encoder delta and touch slots 0..3.
                var encoderNames = new String[] { "MasterTile." + talkbackString + nameAvailable + ".Encoder.", "MasterTile." + talkbackString + keywordsAvailable + ".Encoder.", "MasterTile." + soloString + nameAvailable + ".Encoder.", "MasterTile." + soloString + keywordsAvailable + ".Encoder." };
                var encoderIndex = 0;

                // Encoder n takes switch slot 57+n with no LED of its own, and its ring LED takes
                // RGB slot 57+n. After the loop rgbLedIndex is 61.
                foreach (var encoderName in encoderNames)
                {
                    // Encoder Switches
                    var encoderSw = new PressModesAssignerControlCreator(this, encoderName + "Switch", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[pushSwitchIndex++], null, PressModesAssignerControlCreator.Modes.SinglePress);
                    AddPressModesAssignerControlCreator(encoderSw);

                    // Encoder
                    var encoder = new EncoderPositionAssignerControl(encoderName + "Position", AssignerRegularity.PerConsole, 0, 0, m_encoderDeltas[encoderIndex], null, (IDisplaysLegendOrValue)null, null, false, false, false);
                    AddControl(encoder);

                    // Encoder Touch
                    var encoderTouch = new EncoderTouchAssignerControl(encoderName + "Touch", AssignerRegularity.PerConsole, 0, 0, m_encoderTouches[encoderIndex], encoder);
                    // The touch control is handed the position control created just before it, so
                    // the two must be built in this order.
                    AddControl(encoderTouch);
                    
                    // Encoder Ring LED
                    var encoderRingLed = new LedAssignerControl(encoderName + "Flag", AssignerRegularity.PerConsole, 0, 0, m_rgbLeds[rgbLedIndex++]);
                    AddControl(encoderRingLed);

                    encoderIndex++;
                }

                // Mute Mode LED
                var muteModeLc = new LedAssignerControl("MasterTile.MuteModeLed", AssignerRegularity.PerConsole, 0, 0, m_rgbLeds[rgbLedIndex++]);
                // The mute mode LED took slot 61, and the user mode LED below takes 62, both
                // carried over from the encoder loop.
                AddControl(muteModeLc);

                // User Mode LED
                var userModeLc = new LedAssignerControl("MasterTile.UserModeLed", AssignerRegularity.PerConsole, 0, 0, m_rgbLeds[rgbLedIndex]);
                AddControl(userModeLc);

                // Array order fixes the slots: Focus gets fader 0 and signal meter word 0, Main
                // gets fader 1 and word 1. The gate and comp loops below reuse this array by
                // index.
                var players = new String[] { "MasterTile.Focus.", "MasterTile.Main." };
                var meterIndex = 0;
                var faderIndex = 0;

                foreach (var player in players)
                {
                    // Fader and Fader Touch
                    var faderTouch = new FaderTouchAssignerControl(player + "Fader.Touch", AssignerRegularity.PerConsole, 0, 0, m_faderTouches[faderIndex]);
                    AddControl(faderTouch);

                    var fader = new FaderPositionAssignerControl(player + "Fader.Position", AssignerRegularity.PerConsole, 0, 0, m_faderControllers[faderIndex], null, null, null);
                    AddControl(fader);

                    // Signal Meter
                    var signalMeter = new SignalMeterAssignerControl(player + "Meter.Signal", AssignerRegularity.PerConsole, 0, 0, s_signalMeter, new SegmentedMeterMonoLedWord(s_signalMeter.Segments, false, m_monoLedWords[meterIndex++]));
                    AddControl(signalMeter);

                    faderIndex++;
                }

                // Gate meters read words 16 and 17, and comp meters below read 32 and 33.
                meterIndex = 2 * 8;

                for (Int32 index = 0; index < 2; index++)
                {
                    // Gate Meter
                    var gateMeter = new GateMeterAssignerControl(players[index] + "Meter.Gate", AssignerRegularity.PerConsole, 0, 0, s_gateMeter, new SegmentedMeterMonoLedWord(s_gateMeter.Segments, true, m_monoLedWords[meterIndex++]));
                    AddControl(gateMeter);
                }

                meterIndex = 2 * 2 * 8;
                for (Int32 index = 0; index < 2; index++)
                {
                    // Comp Meter
                    var compMeter = new CompMeterAssignerControl(players[index] + "Meter.Comp", AssignerRegularity.PerConsole, 0, 0, s_compMeter, new SegmentedMeterMonoLedWord(s_compMeter.Segments, true, m_monoLedWords[meterIndex++]));
                    AddControl(compMeter);
                }

                // Automation Bitmap Display Control
                AddControl(new AutomationTileBitmapDisplayControl("MasterTile.Automation.BitmapDisplay", AssignerRegularity.PerConsole, 0, 0, m_lcdBitmapDisplays[0]));

                // Automation Led
                var automationLed = new LedAssignerControl("MasterTile.Automation.Flag", AssignerRegularity.PerConsole, 0, 0, m_rgbLeds[63]);
                // Slot 63 is the last RGB LED allocated above.
                AddControl(automationLed);

                // Test functions are registered only for non-expander tiles, after all controls
                // exist.
                ProcessStore();
            }
        }
        /// <summary>
        /// Registers functions with the TestMode singleton: 50 push switch tests numbered 0..49,
        /// one mute user test and one display test. It then adds four encoder tests and two fader
        /// tests, each fader test being handed m_liveStripSections. The display loop runs once,
        /// with index 0.
        /// </summary>
        private void ProcessStore()
        {
            // Master tests: Push Switches
            TestMode tm = TestMode.Instance;
            // 5 * 2 * 5 = 50 iterations.
            for (int i = 0; i < 5 * 2 * 5; ++i)
            {
                tm.AddFunction(new TestPushSwitchFunction("MasterTile.TestPushSwitchFunction", AssignerRegularity.PerConsole, 0, i));
            }

            // Master tests: MuteUser Push Switch
            //Push switches receive RGB Leds as a third led in these functions.
            tm.AddFunction(new TestPushSwitchFunctionWithExtraLeds("MasterTile.MuteUserTestPushSwitchFunction", AssignerRegularity.PerConsole, 0, 0, 2));

            // Master tests: Push Switches with Displays
            for (int i = 0; i < 1; ++i)
            {
                tm.AddFunction(new TestPushSwitchFunctionWithExtraLeds("MasterTile.TestPushSwitchFunctionWithDisplay", AssignerRegularity.PerConsole, 0, i, 2));
            }

            // Master tests: Encoders & Flags
            for (int i = 0; i < 2 * 2; ++i)
            {
                // Four encoder tests, numbered 0..3, matching the four encoders bound above.
                tm.AddFunction(new TestEncoderAndFlagFunction("MasterTile.TestEncoderFunction", AssignerRegularity.PerConsole, 0, i, true, true));
            }

            // Master tests: Faders & Meters
            for (int i = 0; i < 2; ++i)
            {
                tm.AddFunction(new TestFaderAndMetersFunction("MasterTile.TestFaderFunction", AssignerRegularity.PerConsole, 0, i, m_liveStripSections, true));
            }

        }
        #endregion Construction

        #region Methods

        #region Output On Tile

        /// <summary>
        /// Sets every DAC output to the same intensity value. For types without strip lights the
        /// call does nothing, matching the constructor, which calls AddDacs only for those types.
        /// </summary>
        public override void SetStripLightsGlobalIntensity(UInt16 intensity)
        {
            if (TileType.HasStripLights())
            {   
                foreach (var output in m_dacOutputs)
                {
                    output.Position = intensity;
                }
            }
        }
        #endregion

        #endregion //Methods
    }
}
