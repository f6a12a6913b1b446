#region Using Directives

using PRIRORA.NetworkTypes;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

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
            var assignerFunctionNumber1 = new NetworkFunctionId("ConsolePhysicalModel", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

            // The model stays Unknown when running in development mode, on a console, or when
            // pretending to be on a console.
            var defaultModel = EnumValueEventArgs<PhysicalModel>.GetEnumValueEventArgs(PhysicalModel.Unknown);

            // TempestPC (the PC model) becomes the default only when none of the three conditions holds.
            if (!TalbeVikProcessUtil.IsInDevelopmentMode && !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
            {
                defaultModel = EnumValueEventArgs<PhysicalModel>.GetEnumValueEventArgs(PhysicalModel.TempestPC);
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
