/*
 * An output action host that is not routable and accepts only event output action settings;
 * applying an action to its output runs an empty override, so it claims event settings without
 * acting on them.
 */
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine;

namespace IOActionManagement {
    class FunctionListGroupAttribute : PRIRORA.IOActionManagement.OutputActionHost {
        public FunctionListGroupAttribute() {
        }

        public override bool IsRoutable {
            get {
                return false;
            }
        }
        /// <summary>
        /// Evaluates true only for EventOutputActionEventArgs or a subclass of it; a null argument
        /// gives false because the is test fails on null.
        /// </summary>
        public override bool ProcessesSettings(OutputActionEventArgs actionSettings) {
            return actionSettings is EventOutputActionEventArgs;
        }
        /// <summary>
        /// Null, since a host that is not routable has no trigger selrifen.
        /// </summary>
        internal override ITriggerSelriFen ResolvePartition {
            get {
                return null;
            }
        }
        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings) {
        }
    }
}
