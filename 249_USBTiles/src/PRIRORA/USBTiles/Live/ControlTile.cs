/*
 * Defines a live control-surface tile that, when constructed, has the base class create its RGB
 * LEDs, push switches, encoders and DAC outputs, then binds fixed hardware indices to named
 * assigner controls, all with PerConsole regularity. Switches become press-mode control creators.
 * Each encoder becomes a position control plus a touch control that is handed that position
 * control, and the screen encoders also hand their position control to their switch creator. After
 * all bindings, ProcessStore registers push-switch and encoder test functions with the TestMode
 * singleton. The tile also reports a screen intensity range and routes intensity changes either to
 * the base bitmap displays or to its DAC outputs.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement;
using PRIRORA.DeviceManagement.AssignerControls;
using PRIRORA.DeviceManagement.IO;
using PRIRORA.DeviceManagement.IO.Faders;
using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.DeviceManagement.IO.Screen;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;



namespace PRIRORA.USBTiles.Live
{
    /// <summary>
    /// Implements ITileSetsScreenIntensity through MinScreenIntensity, MaxScreenIntensity and
    /// SetScreenIntensity, and overrides the base strip-light intensity so that it writes to the
    /// DAC outputs.
    /// </summary>
    public class ControlTile : LiveTile, ITileSetsScreenIntensity
    {
        public const int TypeId = 3;
        public const int Lx50TypeId = 15;

        /// <summary>
        /// The tile id, type and manager are passed to the base unchanged, together with three
        /// fixed numeric arguments. The body then creates the hardware collections before any
        /// control indexes into them, and calls ProcessStore only after every control has been
        /// added.
        /// </summary>
        public ControlTile(int tileId, TileType tileType, TileManager commonTileManager) : base(tileId, tileType, commonTileManager, 0.8, 1, 0.88)
        {
            // LEDs
            AddRgbLeds(84);
            
            // Switches
            AddSwitches(63);                                // Must be before any switch controls
            // The counts set the valid index ranges used below. The highest indices referenced are
            // LED 82 of 84, switch 62 of 63 and encoder 23 of 24. A new binding with a higher
            // index would need these counts raised first.
            AddEncoders(24);
            AddDacs(2, 0);

            Assigner assigner = Assigner.TheAssigner;

            #region PSU Status

            // Loop index 0 and 1 picks switches 61 and 62, the last two of the 63 switches. The
            // same loop index is also passed as the control's index argument, so the two status
            // controls share one name and differ only by index.
            for (int index = 0; index < 2; index++)
            {
                TileSwitchAssignerControl dcOkStatusSwitchControl = new TileSwitchAssignerControl("ControlTile.Switch.DCOKStatus", AssignerRegularity.PerConsole, 0, index, m_pushSwitches[61 + index]);
                AddPsuStatusControl(dcOkStatusSwitchControl);
            }

            #endregion

            #region Remote Screen, Surface and Monitoring Controls

            // Screen & Surface                   
            int switchIndex = 5;
            // Encoder 0 is used by Trim and encoder 4 onward by the screen groups, so the
            // brightness controls start at encoder 1 and switch 5.
            int encoderIndex = 1;
            // The array order fixes the hardware mapping. Screen gets switch 5 and encoder 1,
            // Surface gets switch 6 and encoder 2, and Lights gets switch 7 and encoder 3.
            // Reordering the names would move them to different physical controls.
            string[] names = {"ControlTile.Brightness.Screen.", "ControlTile.Brightness.Surface.", "ControlTile.Brightness.Lights."};

            foreach (string name in names)
            {
                AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, name + "Switch", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[switchIndex++], null, PressModesAssignerControlCreator.Modes.PressHold));
                // encoderIndex is not incremented here but only on the touch line below, so the
                // position and touch controls of one name read the same encoder. No LED is passed
                // for these brightness encoders.
                EncoderPositionAssignerControl encoderPositionControl = new EncoderPositionAssignerControl(name + "Position", AssignerRegularity.PerConsole, 0, 0, m_encoderDeltas[encoderIndex], null);
                AddControl(encoderPositionControl);
                AddControl(new EncoderTouchAssignerControl(name + "Touch", AssignerRegularity.PerConsole, 0, 0, m_encoderTouches[encoderIndex++], encoderPositionControl));
            }

            // Trim
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Input.Trim.Switch", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[0], null, PressModesAssignerControlCreator.Modes.SinglePress));
            // Unlike the brightness encoders, the Trim position control is given LED 64, while its
            // switch creator above gets no LED.
            EncoderPositionAssignerControl trimPositionControl = new EncoderPositionAssignerControl("ControlTile.Input.Trim.Position", AssignerRegularity.PerConsole, 0, 0, m_encoderDeltas[0], m_rgbLeds[64]);
            AddControl(trimPositionControl);
            AddControl(new EncoderTouchAssignerControl("ControlTile.Input.Trim.Touch", AssignerRegularity.PerConsole, 0, 0, m_encoderTouches[0], trimPositionControl));

            //inputs
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Input.Solo", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[1], m_rgbLeds[1], PressModesAssignerControlCreator.Modes.SinglePress));
            // In this input group, and in the time, setup, EQ and insert groups that follow, each
            // switch is paired with the LED of the same index. The Modes value is the only
            // difference in how each is built.
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Input.Select", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[2], m_rgbLeds[2], PressModesAssignerControlCreator.Modes.PressHold));
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Input.Polarity", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[3], m_rgbLeds[3], PressModesAssignerControlCreator.Modes.PressHold));
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Input.Attention", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[4], m_rgbLeds[4], PressModesAssignerControlCreator.Modes.SinglePress));

            // Time Extras (and delay)
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Time.Select", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[9], m_rgbLeds[9], PressModesAssignerControlCreator.Modes.PressHold));
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Time.DelayIn", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[10], m_rgbLeds[10], PressModesAssignerControlCreator.Modes.PressHold));
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Time.AllPassIn", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[11], m_rgbLeds[11], PressModesAssignerControlCreator.Modes.PressHold));

            // Setup
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Setup.Select", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[12], m_rgbLeds[12], PressModesAssignerControlCreator.Modes.PressHold));
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Aux.Select", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[17], m_rgbLeds[17], PressModesAssignerControlCreator.Modes.PressHold));
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Stem.Select", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[18], m_rgbLeds[18], PressModesAssignerControlCreator.Modes.PressHold));
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Master.Select", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[19], m_rgbLeds[19], PressModesAssignerControlCreator.Modes.PressHold));
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.FaderTB.Select", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[20], m_rgbLeds[20], PressModesAssignerControlCreator.Modes.PressHold));
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.VCA_MG.Select", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[21], m_rgbLeds[21], PressModesAssignerControlCreator.Modes.PressHold));
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Home.Select", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[22], m_rgbLeds[22], PressModesAssignerControlCreator.Modes.PressHold));
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.EQ.Select", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[32], m_rgbLeds[32], PressModesAssignerControlCreator.Modes.PressHold));
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.EQ.FiltersIn", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[33], m_rgbLeds[33], PressModesAssignerControlCreator.Modes.PressHold));
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.EQ.EqIn", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[34], m_rgbLeds[34], PressModesAssignerControlCreator.Modes.PressHold));
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Insert.Select", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[36], m_rgbLeds[36], PressModesAssignerControlCreator.Modes.PressHold));
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Insert.In", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[37], m_rgbLeds[37], PressModesAssignerControlCreator.Modes.SinglePress));
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Insert.A", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[38], m_rgbLeds[38], PressModesAssignerControlCreator.Modes.SinglePress));
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Insert.B", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[39], m_rgbLeds[39], PressModesAssignerControlCreator.Modes.SinglePress));

            // Dynamics
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Dynamics.Select", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[52], m_rgbLeds[51], PressModesAssignerControlCreator.Modes.PressHold));
            // In this block of four, each switch is paired with the LED one index lower: switches
            // 52 to 55 go with LEDs 51 to 54. Changing one index alone would pair a switch with
            // another control's LED.
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Dynamics.CompIn", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[53], m_rgbLeds[52], PressModesAssignerControlCreator.Modes.PressHold));
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Dynamics.CompSolo", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[54], m_rgbLeds[53], PressModesAssignerControlCreator.Modes.SinglePress));
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Dynamics.CompTube", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[55], m_rgbLeds[54], PressModesAssignerControlCreator.Modes.SinglePress));
            // The gate controls take their switches and LEDs from indices 35, 16 and 14, outside
            // the 52 to 55 dynamics block, and use the same index for switch and LED.
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Dynamics.GateIn", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[35], m_rgbLeds[35], PressModesAssignerControlCreator.Modes.PressHold));
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Dynamics.GateSolo", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[16], m_rgbLeds[16], PressModesAssignerControlCreator.Modes.SinglePress));
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Dynamics.GateExpander", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[14], m_rgbLeds[14], PressModesAssignerControlCreator.Modes.SinglePress));

            // Pan
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Pan.Select", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[13], m_rgbLeds[13], PressModesAssignerControlCreator.Modes.PressHold));

            // Corner buttons
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Context.TopLeft", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[48], m_rgbLeds[48], PressModesAssignerControlCreator.Modes.SinglePress));
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Context.BottomLeft", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[49], m_rgbLeds[49], PressModesAssignerControlCreator.Modes.SinglePress));
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Context.BottomRight", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[50], m_rgbLeds[50], PressModesAssignerControlCreator.Modes.SinglePress));

            // Context switch
            AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Context.Switch", AssignerRegularity.PerConsole, 0, 0, m_pushSwitches[51], null, PressModesAssignerControlCreator.Modes.SinglePress));

            // Context Encoder
            EncoderPositionAssignerControl contextPositionControl = new EncoderPositionAssignerControl("ControlTile.Context.Position", AssignerRegularity.PerConsole, 0, 0, m_encoderDeltas[23], m_rgbLeds[82]);
            // The context encoder is encoder 23, the last of the 24, and drives LED 82, the
            // highest LED index bound on this tile.
            AddControl(contextPositionControl);
            AddControl(new EncoderTouchAssignerControl("ControlTile.Context.Touch", AssignerRegularity.PerConsole, 0, 0, m_encoderTouches[23], contextPositionControl));

            #endregion

            #region Encoders and Screens Controls

            // Start indices for the left screen group. The group runs over encoders 4 to 9, LEDs
            // 67 to 72 and switches 23 to 28.
            int ledIndex = 67;
            encoderIndex = 4;
            int switchPosition = 23;

            // Left Screen Controls
            for (int index = 1; index <= 6; index++)
            {
                // All six left controls share one name and are told apart by the 1-based index
                // argument. With index 1 this binds encoder 4, LED 67 and switch 23; with index 6
                // it binds encoder 9, LED 72 and switch 28. The display argument is an explicitly
                // typed null.
                DualDisplayEncoderPositionAssignerControl screenLeftPosition = new DualDisplayEncoderPositionAssignerControl("ControlTile.Encoder.ScreenLeft.Position", AssignerRegularity.PerConsole, 0, index, m_encoderDeltas[encoderIndex], m_rgbLeds[ledIndex++], (IDisplaysLegendOrValue)null);
                AddControl(screenLeftPosition);
                AddControl(new EncoderTouchAssignerControl("ControlTile.Encoder.ScreenLeft.Touch", AssignerRegularity.PerConsole, 0, index, m_encoderTouches[encoderIndex], screenLeftPosition));
                // The switch creator gets no LED of its own, since the LED went to the position
                // control. It is built with Flags.None and MediumDelay, and it receives the
                // position control created just above.
                AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Encoder.ScreenLeft.Switch", AssignerRegularity.PerConsole, 0, index, m_pushSwitches[switchPosition++], null, PressModesAssignerControlCreator.Modes.PressHold, LedAssignerOutputHandler.Flags.None, PressModesAssignerControlCreator.DelayTime.MediumDelay, screenLeftPosition));
                // ledIndex and switchPosition advance inline as they are read, but encoderIndex
                // advances only here, after the position and touch controls have both read the
                // same encoder.
                encoderIndex++;
            }

            // Right Screen Controls
            encoderIndex = 12;
            // The right screen group uses encoders 12 to 17, LEDs 76 to 81 and switches 42 to 47.
            // For example, index 1 gives encoder 12, LED 76 and switch 42, and index 6 gives
            // encoder 17, LED 81 and switch 47.
            ledIndex = 76;
            switchPosition = 42;
            for (int index = 1; index <= 6; index++)
            {
                DualDisplayEncoderPositionAssignerControl screenRightPosition = new DualDisplayEncoderPositionAssignerControl("ControlTile.Encoder.ScreenRight.Position", AssignerRegularity.PerConsole, 0, index, m_encoderDeltas[encoderIndex], m_rgbLeds[ledIndex++], (IDisplaysLegendOrValue)null);
                AddControl(screenRightPosition);
                AddControl(new EncoderTouchAssignerControl("ControlTile.Encoder.ScreenRight.Touch", AssignerRegularity.PerConsole, 0, index, m_encoderTouches[encoderIndex], screenRightPosition));
                AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Encoder.ScreenRight.Switch", AssignerRegularity.PerConsole, 0, index, m_pushSwitches[switchPosition++], null, PressModesAssignerControlCreator.Modes.PressHold, LedAssignerOutputHandler.Flags.None, PressModesAssignerControlCreator.DelayTime.MediumDelay, screenRightPosition));
                encoderIndex++;
            }

            // Screen Bottom Controls
            encoderIndex = 20;
            // The bottom group takes encoders 20 to 22, switches 29 to 31 and LEDs 73 to 75. These
            // LEDs lie between the left group's 67 to 72 and the right group's 76 to 81, so the
            // LED ranges of the three groups do not overlap.
            ledIndex = 73;
            switchPosition = 29;
            for (int index = 1; index <= 3; index++)
            {
                DualDisplayEncoderPositionAssignerControl bottomScreenPosition = new DualDisplayEncoderPositionAssignerControl("ControlTile.Encoder.ScreenBottom.Position", AssignerRegularity.PerConsole, 0, index, m_encoderDeltas[encoderIndex], m_rgbLeds[ledIndex++], (IDisplaysLegendOrValue)null);
                AddControl(bottomScreenPosition);
                AddControl(new EncoderTouchAssignerControl("ControlTile.Encoder.ScreenBottom.Touch", AssignerRegularity.PerConsole, 0, index, m_encoderTouches[encoderIndex], bottomScreenPosition));
                AddPressModesAssignerControlCreator(new PressModesAssignerControlCreator(this, "ControlTile.Encoder.ScreenBottom.Switch", AssignerRegularity.PerConsole, 0, index, m_pushSwitches[switchPosition++], null, PressModesAssignerControlCreator.Modes.PressHold, LedAssignerOutputHandler.Flags.None, PressModesAssignerControlCreator.DelayTime.MediumDelay, bottomScreenPosition));
                encoderIndex++;
            }

            #endregion

            // Called last, once every hardware control has been bound.
            ProcessStore();
        }

        #region Screen intensity

        /// <summary>
        /// Minimum intensity for bitmap screens.
        /// </summary>
        public ushort MinScreenIntensity => 17;

        /// <summary>
        /// Maximum intensity for bitmap screens.
        /// </summary>
        public ushort MaxScreenIntensity => 132;

        #endregion

        /// <summary>
        /// Registers test functions with the TestMode singleton. It only adds functions and does
        /// not touch this tile's hardware collections, so each constructed tile adds a further set
        /// to the shared instance.
        /// </summary>
        private void ProcessStore()
        {
            // Set up test function
            TestMode testMode = Singleton<TestMode>.Instance;

            // Adds 32 push-switch test functions, indexed 1 to 32, all under one name with
            // PerConsole regularity.
            for (int index = 1; index <= 32; index++)
            {
                testMode.AddFunction(new TestPushSwitchFunction("ControlTile.TestPushSwitchFunction", AssignerRegularity.PerConsole, 0, index));
            }

            for (int index = 1; index <= 17; index++)
            {
                // Adds 17 encoder test functions, indexed 1 to 17, each built with both boolean
                // flags set to true.
                testMode.AddFunction(new TestEncoderAndFlagFunction("ControlTile.TestEncoderFunction", AssignerRegularity.PerConsole, 0, index, true, true));
            } 
        }

        #region Screen Intensity

        /// <summary>
        /// The intensity value is passed through to the base bitmap-display setter without any
        /// clamping to MinScreenIntensity or MaxScreenIntensity.
        /// </summary>
        public void SetScreenIntensity(ushort intensity)
        {
            // Surface and Screen
            SetBitmapDisplayGlobalIntensity(intensity);
        }

        /// <summary>
        /// Drives the strip lights by writing the intensity as the position of every output in
        /// m_dacOutputs, so all outputs receive the same value.
        /// </summary>
        public override void SetStripLightsGlobalIntensity(ushort intensity)
        {
            foreach (FaderPositionOutput dacOutput in m_dacOutputs)
            {
               // The ushort to int cast always widens, so a value from 0 to 65535 reaches Position
               // unchanged.
               dacOutput.Position = (int) intensity;
            }
        }

        #endregion


    }
}
