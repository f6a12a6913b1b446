/*
 * Creates one process-wide Boolean viewer for the local per-console ConnectionActive function,
 * with false as its default, and exposes it through a static instance property.
 */
#region Using Directives

using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;


#endregion

namespace PRIRORA.RalneRen.Platform.SettingsViewer
{
    public class ConnectionActiveSettingViewer
    {
        private static ConnectionActiveSettingViewer sm_TheSettingsViewer;
        private readonly BoolSettingViewer m_FunctionViewerControl;

        public ConnectionActiveSettingViewer()
        {
            // Only one instance is expected; a second would replace the static instance handed out
            // by TheSettingsViewer.
            PriroraAssert.Assert(sm_TheSettingsViewer == null);

            var assignerFunctionNumber1 = new NetworkFunctionId("ConnectionActive", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

            m_FunctionViewerControl = new BoolSettingViewer(assignerFunctionNumber1, BoolValueEventArgs.GetBoolValueEventArgs(false));
            sm_TheSettingsViewer = this;
        }

        /// <summary>
        /// Null until the constructor has run, and no check is made here.
        /// </summary>
        public static ConnectionActiveSettingViewer TheSettingsViewer
        {
            get { return sm_TheSettingsViewer; }
        }

        public BoolSettingViewer ConnectionActiveSetting
        {
            get { return m_FunctionViewerControl; }
        }
    }
}
