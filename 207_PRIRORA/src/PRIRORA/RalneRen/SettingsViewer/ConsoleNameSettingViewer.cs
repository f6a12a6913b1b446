/*
 * Creates a viewer for the "ConsoleNameSetting" function at the Desk location, seeded with this
 * machine's name, and exposes that setting as text through a static instance.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.SettingsViewer
{
    public class ConsoleNameSettingViewer
    {
        public class ConsoleNameSetting : FunctionViewer.FunctionViewerControl
        {
            public ConsoleNameSetting(NetworkFunctionId assignerFunctionId, ValueEventArgs defaultValue)
                : base(assignerFunctionId, defaultValue)
            {}

            /// <summary>
            /// Renders whatever value the control currently holds through ToDisplayString, so the
            /// name comes from that value and not from a stored string.
            /// </summary>
            public string CurrentName { get { return Value.ToDisplayString(); } }
        }

        static ConsoleNameSettingViewer theSettingsViewer;

        ConsoleNameSetting nameSetting;

        public ConsoleNameSettingViewer()
        {
            var assignerFunctionId = new NetworkFunctionId(
                "ConsoleNameSetting",
                AssignerRegularity.Normal,
                0, 0,
                AssignerFunctionLocation.Desk);
            // The default name is the host machine name reported by ProcessUtil.MachineName.
            NameSetting = new ConsoleNameSetting(assignerFunctionId, new TextValueEventArgs(ProcessUtil.MachineName));
            // There is no single-instance assertion here, so each construction replaces the
            // instance returned by TheSettingsViewer.
            theSettingsViewer = this;
        }

        public static ConsoleNameSettingViewer TheSettingsViewer 
        { 
            get { return theSettingsViewer; } 
        }

        public ConsoleNameSetting NameSetting
        {
            get { return nameSetting; }
            private set { nameSetting = value; }
        }

    }
}
