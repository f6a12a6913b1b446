/*
 * Binds the console-wide control tile. The constructor builds three group assigners, runs
 * DoAssignment to push test mode into two of them, and then binds the three brightness position
 * controls. Each brightness control goes to a function whose regularity, index and location follow
 * the application network mode. The constructor subscribes to mode changes and calls the handler
 * once so the bindings exist before any change arrives. Both the constructor and the handler run
 * under m_lock, so a change event on another thread waits until the initial binding is done.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.ControlSurfaceInfo;
using PRIRORA.FrontPanel.Shared;
using PRIRORA.FrontPanel.Shared.Functions;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.GroupAssigners;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.TileManagement
{
    /// <summary>
    /// Control Tile(s) assignment control
    /// </summary>
    class ControlTileAssignment : TileAssignment
    {
        #region assigners
        private readonly TileStaticGroupAssigner m_surfaceGroupAssigner;
        /// <summary>
        /// Built with a path function group and a matrix function group; DoAssignment does not pass
        /// test mode to it.
        /// </summary>
        private readonly ContextGroupAssigner m_contextGroupAssigner;
        private readonly TileStaticGroupAssigner m_tileStaticGroupAssigner;
        #endregion

        #region private fields
        /// <summary>
        /// Source of the network mode data, read on every change notification.
        /// </summary>
        private readonly AppNetworkModeSettingsViewer.AppNetworkModeViewerControl m_viewerControl;
        /// <summary>
        /// Serialises the constructor's subscribe-and-bind step with later mode-change callbacks.
        /// </summary>
        private readonly object m_lock = new object();
        #endregion

        public ControlTileAssignment(int tileId)
            : base(tileId)
        {
            m_contextGroupAssigner = new ContextGroupAssigner(
                "ControlTileContextControls.PerSurface",
                AssignerRegularity.PerConsole,
                0,
                0,
                "StripFPFunctions.Path",
                "StripFPMatrixFunctions",
                default(AssignerRegularity),
                0,
                0);

            m_tileStaticGroupAssigner = new TileStaticGroupAssigner(
                "ControlTile.ContextControls",
                AssignerRegularity.PerConsole,
                0,
                0,
                "ControlTile.ContextFunctions",
                AssignerRegularity.PerConsole,
                0,
                0,
                "ControlTile.TestContextFunctions",
                AssignerRegularity.PerConsole,
                0, 0, null);

            // start of brightness and display functions templates
            m_surfaceGroupAssigner = new TileStaticGroupAssigner(
                "ControlTile.SurfaceControls",
                AssignerRegularity.PerConsole,
                0,0,
                "ControlTile.SurfaceFunctions",
                AssignerRegularity.PerConsole,0,0,
                "ControlTile.SurfaceTestFunctions",
                AssignerRegularity.PerConsole,0,0,
                null);

            DoAssignment();

            // brightness (dimmer) function assignments
            lock (m_lock)
            {
                // Monitor locks are reentrant, so calling the handler below while this thread
                // holds m_lock cannot deadlock. The direct call binds brightness for the current
                // mode without waiting for a change.
                m_viewerControl = AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData;
                m_viewerControl.ValueChanged += AppModeDataOnValueChanged;
                AppModeDataOnValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Maps the mode as follows: StandAlone gives Central at ControlSurface, Local gives
        /// StereoPlusControl at AudioServer, and Remote gives MultichannelPlusControl at
        /// AudioServer. For example, Remote with ConnectionIndex 2 binds all three controls to
        /// functions with regular 2 on the audio server.
        /// </summary>
        private void AppModeDataOnValueChanged(object sender, EventArgs e)
        {
            lock (m_lock)
            {
                var vs = m_viewerControl.ModeDataValue;
                // With no mode data, the earlier bindings are left untouched.
                if (vs == null) return;
                var location = vs.Mode == AppNetworkMode.StandAlone ? AssignerFunctionLocation.ControlSurface : AssignerFunctionLocation.AudioServer;
                // Any mode other than Local or Remote falls through to Central. The
                // SurfaceAppLevels value is then cast straight to AssignerRegularity.
                var regularity = (AssignerRegularity)(vs.Mode == AppNetworkMode.Local ? SurfaceAppLevels.StereoPlusControl : vs.Mode == AppNetworkMode.Remote ? SurfaceAppLevels.MultichannelPlusControl : SurfaceAppLevels.Central);
                // A missing connection index binds to regular 0.
                var connectionIndex = vs.ConnectionIndex ?? 0;
                // dim the master based on the master's app mode and in focus relationship, given by the master
                Assigner.TheAssigner.AssignById(new NetworkControlId("ControlTile.Brightness.Surface.Position", AssignerRegularity.PerConsole, 0, 0, AssignerControlLocation.ControlSurface), new NetworkFunctionId("SurfaceBrightness", regularity, connectionIndex, 0, location));
                Assigner.TheAssigner.AssignById(new NetworkControlId("ControlTile.Brightness.Screen.Position", AssignerRegularity.PerConsole, 0, 0, AssignerControlLocation.ControlSurface), new NetworkFunctionId("ScreenBrightness", regularity, connectionIndex, 0, location));
                Assigner.TheAssigner.AssignById(new NetworkControlId("ControlTile.Brightness.Lights.Position", AssignerRegularity.PerConsole, 0, 0, AssignerControlLocation.ControlSurface), new NetworkFunctionId("LightsBrightness", regularity, connectionIndex, 0, location));
            }
        }

        protected sealed override void DoAssignment()
        {
            // Only m_surfaceGroupAssigner is checked, because the constructor assigns
            // m_tileStaticGroupAssigner before it; if the surface assigner is non-null, the other
            // is too.
            if (m_surfaceGroupAssigner != null)
            {
                m_surfaceGroupAssigner.SetTestMode(InTestMode);
                m_tileStaticGroupAssigner.SetTestMode(InTestMode);
            }
        }
    }
}
