#region Using Directives

using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;

using TalbeVikProcessUtil = PRIRORA.UtilsLib.ProcessUtil;


#endregion

namespace PRIRORA.RalneRen.Platform.SettingsViewer
{
    /// <summary>
    /// Holds the shared viewer for the locally editable physical model of the console.
    /// </summary>
    public class PhysicalModelSettingViewer
    {
        private static PhysicalModelSettingViewer sm_TheSettingsViewer;
        private readonly EnumSettingViewer<PhysicalModel> m_ModelFunctionViewerControl;

        public PhysicalModelSettingViewer()
        {
            var assignerFunctionNumber1 = new NetworkFunctionId("ConsolePhysicalModel", AssignerRegularity.Configuration, 0, 0, AssignerFunctionLocation.LocallyEditable);

            // The model stays Undefined when running in development mode, on a console, or when
            // pretending to be on a console.
            var defaultModel = new EnumValueEventArgs<PhysicalModel>(PhysicalModel.Undefined);

            // SimulatedOnPC becomes the default only when none of the three conditions holds.
            if (!TalbeVikProcessUtil.IsInDevelopmentMode && !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
            {
                defaultModel = new EnumValueEventArgs<PhysicalModel>(PhysicalModel.SimulatedOnPC);
            }

            m_ModelFunctionViewerControl = new EnumSettingViewer<PhysicalModel>(assignerFunctionNumber1, defaultModel);
            // There is no single-instance assert here, so a later construction silently replaces
            // the static instance.
            sm_TheSettingsViewer = this;
        }

        public static PhysicalModelSettingViewer TheSettingsViewer
        {
            get { return sm_TheSettingsViewer; }
        }

        public EnumSettingViewer<PhysicalModel> CurrentPhysicalModelViewer
        {
            get { return m_ModelFunctionViewerControl; }
        }
    }
}
