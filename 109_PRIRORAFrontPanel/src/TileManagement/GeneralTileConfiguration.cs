/*
 * Performs console-wide tile setup and is shaped as an event handler. Configure binds the tile
 * test-mode monitor, creates a backlight colour function that starts at white and binds its
 * control, and sets the base select-switch functions for single-select strips. It then subscribes
 * to application network mode changes and runs the handler once, which binds the three brightness
 * controls to mode-dependent functions. Last, it adds the settings command level, which the
 * backlight function was given, to the command interpreter.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.CmdInterp;
using PRIRORA.FrontPanel.Shared.Functions;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.TileManagement
{
    public static class GeneralTileConfiguration
    {
        private const double DefaultBitmapDisplayContrast = 50;
        private static SeverityTraceSource s_trace = new SeverityTraceSource("GeneralTileConfiguration");

        #region methods
        /// <summary>
        /// Both parameters are ignored, so it can be called directly or attached to any
        /// EventHandler event.
        /// </summary>
        public static void Configure(object sender, EventArgs eventArgs)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "CONFIGURE");

            // Created first so it can be passed to the backlight function, and added to the
            // interpreter only at the end of Configure.
            var cmdLevelTile = new CmdLevel("SETtings", "General Tile Configuration Settings");

            // Both ids are console-wide at index 0, so one monitor control serves all tiles.
            Assigner.TheAssigner.AssignById(
                new NetworkControlId(
                    "TileTestModeMonitor",
                    AssignerRegularity.PerConsole, 0, 0,
                    AssignerControlLocation.ControlSurface),
                new NetworkFunctionId(
                    "TileTestMode",
                    AssignerRegularity.PerConsole, 0, 0,
                    AssignerFunctionLocation.ControlSurface));
            // Starts at White. The control below binds to it by name, regularity and indices
            // rather than by this reference.
            var backlightFn = new BacklightColourFunction(
                "BacklightColour",
                AssignerRegularity.PerConsole,
                0,
                0,
                EnumValueEventArgs<BacklightColour>.GetEnumValueEventArgs(BacklightColour.White), cmdLevelTile);
            // Uses a plain FunctionId with the same name, regularity and indices as the function
            // just built.
            Assigner.TheAssigner.AssignById(
                new NetworkControlId("BacklightColourCtrl", AssignerRegularity.PerConsole, 0, 0,
                    AssignerControlLocation.ControlSurface), new FunctionId("BacklightColour", AssignerRegularity.PerConsole, 0, 0));

            // Sets the strip select switches to single select, so they work as one-of-many rather
            // than independent toggles.
            TileSelectSwitchManager.Instance.SetBaseFuncs(
                "StripControls",
                0,
                true,
                SelectSwitchManager.SelectSwitchMode.SingleSelect,
                AssignerFunctionLocation.ControlSurface);

            // Subscribes, then calls the handler once with a null sender so the current mode is
            // bound at once; the handler does not read the sender.
            AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ValueChanged += AppModeDataOnValueChanged;
            AppModeDataOnValueChanged(null, EventArgs.Empty);

            Singleton<Interp>.Instance.FindOrAddLevel("TIleconfig").AddCmd(cmdLevelTile);

            s_trace.TraceEvent(TraceEventType.Information, 0, "CONFIG DONE");
        }

        /// <summary>
        /// Any mode other than Local or Remote keeps the defaults of PerConsole, index 0 and
        /// ControlSurface. Unlike the control tile's handler, it does not map other modes to
        /// Central. For example, Local with a null ConnectionIndex binds to StereoPlusControl,
        /// regular 0, on the audio server.
        /// </summary>
        private static void AppModeDataOnValueChanged(object sender, EventArgs e)
        {
            var vs = AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ModeDataValue;
            // With no mode data, the previous brightness bindings are kept.
            if (vs == null) return;
            int connectionIndex = 0;
            var regularity = AssignerRegularity.PerConsole;
            var functionLocation = AssignerFunctionLocation.ControlSurface;
            if (vs.Mode == AppNetworkMode.Local)
            {
                connectionIndex = vs.ConnectionIndex ?? 0;
                regularity = (AssignerRegularity) SurfaceAppLevels.StereoPlusControl;
                functionLocation = AssignerFunctionLocation.AudioServer;
            }
            else if (vs.Mode == AppNetworkMode.Remote)
            {
                connectionIndex = vs.ConnectionIndex ?? 0;
                regularity = (AssignerRegularity) SurfaceAppLevels.MultichannelPlusControl;
                functionLocation = AssignerFunctionLocation.AudioServer;
            }

            // control the brightness function values
            Assigner.TheAssigner.AssignById(new NetworkControlId("SurfaceBrightnessCtrl", AssignerRegularity.PerConsole, 0, 0, AssignerControlLocation.ControlSurface), new NetworkFunctionId("SurfaceBrightness", regularity, connectionIndex, 0, functionLocation));
            Assigner.TheAssigner.AssignById(new NetworkControlId("SmallScreenBrightnessCtrl", AssignerRegularity.PerConsole, 0, 0, AssignerControlLocation.ControlSurface), new NetworkFunctionId("ScreenBrightness", regularity, connectionIndex, 0, functionLocation));
            Assigner.TheAssigner.AssignById(new NetworkControlId("LightsBrightnessCtrl", AssignerRegularity.PerConsole, 0, 0, AssignerControlLocation.ControlSurface), new NetworkFunctionId("LightsBrightness", regularity, connectionIndex, 0, functionLocation));
        }
        #endregion methods
    }
}
