/*
 * Holds the single enum viewer for the local per-console ConsoleModel function, with Unknown as
 * its default value. TheCapabilitiesViewer hands out the instance and asserts that the constructor
 * has run.
 */
#region Using Directives

using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;


#endregion

namespace PRIRORA.RalneRen.Platform.SettingsViewer
{
    public class SystemCapabilitiesViewer
    {
        private static SystemCapabilitiesViewer sm_TheSettingsViewer;
        private readonly EnumSettingViewer<Model> m_ModelFunctionViewerControl;

        public SystemCapabilitiesViewer()
        {
            // Construction is expected once; the assertion fires if a second instance is made.
            PriroraAssert.Assert(sm_TheSettingsViewer == null);

            var assignerFunctionNumber1 = new NetworkFunctionId("ConsoleModel", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

            // The model defaults to Unknown unless the options select the broadcast family.
            var defaultModel = EnumValueEventArgs<Model>.GetEnumValueEventArgs(Model.Unknown);

            if (Options.Options.IsBroadcastFamily)
            {
                defaultModel = EnumValueEventArgs<Model>.GetEnumValueEventArgs(Model.Unknown);
            }

            // The viewer is created after the default is chosen, so the option check can affect
            // the default it receives.
            m_ModelFunctionViewerControl = new EnumSettingViewer<Model>(assignerFunctionNumber1, defaultModel);

            sm_TheSettingsViewer = this;
        }

        public static SystemCapabilitiesViewer TheCapabilitiesViewer
        {
            get
            {
                // The message names the property, so a failed assertion shows that it was read
                // before any instance was constructed.
                PriroraAssert.Assert(sm_TheSettingsViewer != null,
                                  "SystemCapabilitiesViewer.TheCapabilitiesViewer called before instance created.");
                return sm_TheSettingsViewer;
            }
        }

        public EnumSettingViewer<Model> CurrentModel
        {
            get { return m_ModelFunctionViewerControl; }
        }
    }
}
