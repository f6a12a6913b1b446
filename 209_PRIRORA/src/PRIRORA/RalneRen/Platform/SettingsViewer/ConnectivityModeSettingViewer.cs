/*
 * Builds the enum viewer for the ConnectivityMode function when constructed and exposes it both
 * through the static instance property and through CurrentMode.
 */
#region Using Directives

using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;


#endregion

namespace PRIRORA.RalneRen.Platform.SettingsViewer
{
    /// <summary>
    /// Holds the single shared viewer for the locally editable ConnectivityMode setting, which
    /// has no value until the function sends one.
    /// </summary>
    public class ConnectivityModeSettingViewer
    {
        private static ConnectivityModeSettingViewer sm_TheSettingsViewer;
        private readonly EnumSettingViewer<ConnectivityMode> m_FunctionViewerControl;

        public ConnectivityModeSettingViewer()
        {
            PriroraAssert.Assert(sm_TheSettingsViewer == null);

            var assignerFunctionNumber1 = new NetworkFunctionId("ConnectivityMode", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

            // With a null default, GetValue on CurrentMode traces an error and returns
            // default(ConnectivityMode) for as long as Value is null.
            m_FunctionViewerControl = new EnumSettingViewer<ConnectivityMode>(assignerFunctionNumber1, null);
            sm_TheSettingsViewer = this;
        }

        /// <summary>
        /// Assigned only by the constructor, so it is null before the constructor runs.
        /// </summary>
        public static ConnectivityModeSettingViewer TheSettingsViewer
        {
            get { return sm_TheSettingsViewer; }
        }

        public EnumSettingViewer<ConnectivityMode> CurrentMode
        {
            get { return m_FunctionViewerControl; }
        }
    }
}
