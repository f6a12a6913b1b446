/*
 * Defines an output action host that claims only event output settings, reports itself as not
 * routable, and does nothing when an action is applied.
 */
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;

namespace IOActionManagement
{
    class MenuSettingsEditorSerializer : OutputActionHost
    {
        public MenuSettingsEditorSerializer()
        {
        }

        public override bool IsRoutable
        {
            get { return false; }
        }

        public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
        {
            // Matches by runtime type, so subclasses of EventOutputActionEventArgs are claimed
            // too.
            return actionSettings is EventOutputActionEventArgs;
        }

        internal override ITriggerSelriFen CloseBookmark => null;

        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
        }
    }
}
