/*
 * Builds the DAW control functions for one DAW channel of the given regularity and index: fader,
 * meter, V-Pot with its LED, the switch functions, auto mode and path label. Each is stored on the
 * block, some with a fixed LED colour, and once all are stored RegisterImage resets every
 * disableable DAW function to its default value. Through the ReferenceSite interface the block
 * also applies a base colour to its fader function.
 */
namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.Adaptors;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;
    using PRIRORA.DawControl;
    using PRIRORA.DawControl.Assigner;
    using PRIRORA.DawControl.Assigner.DawAssignerFunctions;
    using PRIRORA.AudioServer.DawControl.DawAssignerFunctions;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    internal class ImageEditor : ImageTable, ReferenceSite
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("DawChanProcessingBlock");

        /// <summary>
        /// These display name lists are handed to the function constructors; the arrays are static
        /// and shared by every instance, so their contents must not be changed.
        /// </summary>
        private static readonly string[] s_faderGainNames = new string[] { "Gain", "Fader Gain" };
        private static readonly string[] s_vSelNames = new string[] { "VSel", "V-Sel" };
        private static readonly string[] s_vPotNames = new string[] { "VPot", "V-Pot" };
        private static readonly string[] s_meterNames = new string[] { "Mtr", "DawMeter" };
        private static readonly string[] s_muteNames = new string[] { "Mute" };
        private static readonly string[] s_selectNames = new string[] { "Sel" };
        private static readonly string[] s_recArmNames = new string[] { "Rec", "Record", "Record Arm" };
        private static readonly string[] s_autoNames = new string[] { "Auto" };
        private static readonly string[] s_autoModeNames = new string[] { "Auto", "Auto Mode" };
        private static readonly string[] s_soloNames = new string[] { "Solo" };
        private static readonly string[] s_pathLabelNames = new string[] { "Name" };
        private static readonly string[] s_faderToZeroNames = new string[] { "0 dB" };

        /// <summary>
        /// Held in its own field so that CopyView can reach the fader without searching the stored
        /// functions.
        /// </summary>
        private readonly DawAssignerFunction faderFunction;

        private const LedColourType DefaultLedColour = LedColourType.White;

        public ImageEditor(AssignerRegularity regularity, int regular)
            : base(regularity, regular, AutoSection.DawControl, LedColourType.White)
        {
            FaderDawAssignerFunction fader;

            faderFunction = fader = new FaderDawAssignerFunction(new FunctionId("FaderGain", regularity, regular), s_faderGainNames, DawControlMessage.Fader, true, true);
            // The fader is stored with LedColourType.NotSet rather than the White passed to the
            // base constructor.
            StoreAssignerFunction(fader, LedColourType.NotSet);

            // The meter function writes its values to the shared meter collator, not to this
            // block.
            StoreAssignerFunction(new DeploymentInvoker(new FunctionId("Meter", regularity, regular), s_meterNames));

            StoreAssignerFunction(new EncoderDawAssignerFunction(new FunctionId("VPot", regularity, regular), s_vPotNames, DawControlMessage.ChVPot));

            // The LED function reuses the V-Pot name list of the encoder above.
            LedDawAssignerFunction vPotLed = new LedDawAssignerFunction(new FunctionId("VPotLed", regularity, regular), s_vPotNames, DawControlMessage.ChVPotLed);
            StoreAssignerFunction(vPotLed);

            SwitchLedDawAssignerFunction vSelSwitch;
            // Kept in a local because the colour switch below is built from its name, regularity,
            // regular and index.
            StoreAssignerFunction(vSelSwitch = new SwitchLedDawAssignerFunction(new FunctionId("VSel", regularity, regular), s_vSelNames, DawControlMessage.ChVSel, true, true));

            // Mute and record arm get red LEDs, the auto switch gets green and solo gets an
            // explicit white; the rest are stored without a colour argument.
            StoreAssignerFunction(new SwitchLedDawAssignerFunction(new FunctionId("FaderMute", regularity, regular), s_muteNames, DawControlMessage.Cut, true, true), LedColourType.Red);

            StoreAssignerFunction(new SwitchLedDawAssignerFunction(new FunctionId("DawSel", regularity, regular), s_selectNames, DawControlMessage.Select, true, true));

            StoreAssignerFunction(new SwitchLedDawAssignerFunction(new FunctionId("RecArm", regularity, regular), s_recArmNames, DawControlMessage.RecReady, true, true), LedColourType.Red);

            StoreAssignerFunction(new SwitchLedDawAssignerFunction(new FunctionId("AutoSw", regularity, regular), s_autoNames, DawControlMessage.AutoSw, true, true), LedColourType.Green);

            // Function to set the auto mode being used.
            StoreAssignerFunction(new EnumDawAssignerFunction<DawAutoMode>(new FunctionId("AutoMode", regularity, regular), s_autoModeNames, DawControlMessage.AutoMode, false, true));

            StoreAssignerFunction(new SwitchLedDawAssignerFunction(new FunctionId("Solo", regularity, regular), s_soloNames, DawControlMessage.Solo, true, true), LedColourType.White);

            StoreAssignerFunction(new SwitchLedDawAssignerFunction(new FunctionId("FaderToZero", regularity, regular), s_faderToZeroNames, DawControlMessage.FaderToZero, true, true));

            // The path label. Only 0-7 should go here - if an 8 meter port is added, this should be changed to not going to 8 meter port phys connections.
            StoreAssignerFunction(new IconOptions(new FunctionId("PathLabel", regularity, regular), s_pathLabelNames, DawControlMessage.ChName, 8, true));

            // Path colours.
            new BaseColourChangeSwitch(vSelSwitch.Name, vSelSwitch.Regularity, vSelSwitch.Regular, vSelSwitch.Index, "MuteColour.VSel", LedColourType.Red);

            // This must come after every StoreAssignerFunction call, because it resets only the
            // functions already stored on the block.
            RegisterImage();
        }

        /// <summary>
        /// An explicit interface member, so it can be reached only through a ReferenceSite
        /// reference; the colour goes to the fader function only.
        /// </summary>
        void ReferenceSite.CopyView(LedColourType colour)
        {
            if (faderFunction != null)
            {
                faderFunction.SetBaseColour(colour, true);
            }
            else
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetFaderColour called but there's no fader function to set.");
            }
        }
    }
}
