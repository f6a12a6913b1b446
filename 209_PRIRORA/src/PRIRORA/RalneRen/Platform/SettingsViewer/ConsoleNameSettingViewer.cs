/*
 * Builds a text viewer for the per-console ConsoleNameSetting function, defaulting to the machine
 * name, and exposes it through a static instance and NameSetting.
 */
#region Using Directives

using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;


#endregion

namespace PRIRORA.RalneRen.Platform.SettingsViewer
{
    public class ConsoleNameSettingViewer
    {
        private static ConsoleNameSettingViewer sm_TheSettingsViewer;

        /// <summary>
        /// This constructor does not assert that it runs once, so a later instance replaces the one
        /// TheSettingsViewer returns.
        /// </summary>
        public ConsoleNameSettingViewer()
        {
            var assignerFunctionNumber = new NetworkFunctionId("ConsoleNameSetting", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

            NameSetting = new ConsoleNameSetting(assignerFunctionNumber, new TextValueEventArgs(ProcessUtil.MachineName));
            sm_TheSettingsViewer = this;
        }

        public static ConsoleNameSettingViewer TheSettingsViewer
        {
            get { return sm_TheSettingsViewer; }
        }

        public ConsoleNameSetting NameSetting { get; private set; }

        public class ConsoleNameSetting : FunctionViewerControl
        {
            public ConsoleNameSetting(NetworkFunctionId assignerFunctionId, ValueEventArgs defaultValue) : base(assignerFunctionId, defaultValue) { }

            public string CurrentName
            {
                // Renders the base Value as display text, so the name follows whatever value the
                // base control holds now.
                get { return Value.ToDisplayString(); }
            }
        }
    }
}
