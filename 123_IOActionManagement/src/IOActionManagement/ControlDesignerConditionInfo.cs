/*
 * An output action host that accepts only EventOutputActionEventArgs settings, reports itself as
 * not routable, returns no AddMenu trigger and does nothing when an action is applied.
 */
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;

namespace IOActionManagement {
     class ControlDesignerConditionInfo : OutputActionHost {
        public  ControlDesignerConditionInfo() {
        }
        public override bool IsRoutable {
            get { return false; }
        }
        public override bool ProcessesSettings( OutputActionEventArgs actionSettings) {
            // Subclasses of EventOutputActionEventArgs also match, and null input gives false.
            return actionSettings as EventOutputActionEventArgs != null;
        }
        internal override ITriggerSelriFen AddMenu {
            get {
                return null;
            }
        }
        protected override void ApplyActionToOutput( OutputActionEventArgs actionSettings) {

        }
    }
}
