/*
 * Drives an LED tally on a target looked up by an event routing id. Each boolean value reaching
 * IncreaseWindow sends On or Off to that target's displays. The id starts as the first constructor
 * argument. It is replaced from the serialized ToolboxStack or from
 * UserKeyTallyEventDestinationSettingsValueEventArgs, and each of these is followed by
 * DeployAspect, so the target is looked up again.
 */
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;

namespace EventManagement {
    class EditorSite : ToolboxFactory {
        private int targetEventRoutingId;
        private DeploymentService targetFunction;
        public EditorSite(int nextPropStore, int syncObjectCache) : base(nextPropStore, syncObjectCache){
            // The routing id is seeded from the same first argument the base class receives, so a
            // new instance targets that id until settings replace it.
            targetEventRoutingId = nextPropStore;
        }

        public override void DeployAspect() {
            // A target is looked up for a positive id; a non-positive id drops the current
            // target.
            if (targetEventRoutingId > 0) {
                // SaveProject on the event manager maps the id to the DeploymentService that
                // IncreaseWindow sends to. If it returns null, values are dropped until the next
                // lookup.
                targetFunction = Singleton<EventManager>.Instance.SaveProject(targetEventRoutingId);
            } else if (targetFunction != null && targetEventRoutingId <= 0) {
                targetFunction = null;
            }
        }
        public override void DisposeWindow(){
            targetFunction = null;
        }
        
        protected override void IncreaseWindow(){
            // True sends LedValueEventArgs.On and false sends Off. Values of other types are
            // ignored, and so is any value while there is no target.
            if (RebuildNetwork is BoolValueEventArgs) {
                bool isOn = (RebuildNetwork as BoolValueEventArgs).BoolValue;
                if (targetFunction != null)
                    targetFunction.SendToDisplays(isOn ? LedValueEventArgs.On : LedValueEventArgs.Off);
            }
        }

        public override void FormatDialog(DockingPaneLoader.BookmarkConverter nextPropStore, Window syncObjectCache){
            ToolboxStack work = nextPropStore as ToolboxStack;
            if (work != null){
                targetEventRoutingId = work.PublishSymbol;
                DeployAspect();
            }
        }
        public override void DisconnectEditor(EventModuleSettingsValueEventArgs nextPropStore){
            UserKeyTallyEventDestinationSettingsValueEventArgs args = nextPropStore as 
                UserKeyTallyEventDestinationSettingsValueEventArgs;
            if (args != null){
                targetEventRoutingId = args.TargetEventRoutingId;
                DeployAspect();
            }
        }
        public override DockingPaneLoader.BookmarkConverter GenerateOutline(){
            return new ToolboxStack(nextPropStore, syncObjectCache, targetEventRoutingId);
        }
        public override EventModuleSettingsValueEventArgs ClearMenu(){
            UserKeyTallyEventDestinationSettingsValueEventArgs uktedsvea = new UserKeyTallyEventDestinationSettingsValueEventArgs(nextPropStore, syncObjectCache, targetEventRoutingId);
            return uktedsvea;
        }

        /// <summary>
        /// Serializes only the routing id, as protobuf member 1, next to the two values handed to
        /// the FunctionTable base.
        /// </summary>
        [ProtoContract ]
        public class ToolboxStack : ToolboxFactory.FunctionTable {
            [ProtoMember(1 )]
            private readonly int targetEventRoutingId;

            public ToolboxStack(){ }
            public ToolboxStack(int nextPropStore, int syncObjectCache, int activeManager) : base(nextPropStore, syncObjectCache){
                targetEventRoutingId = activeManager;
            }

            public int PublishSymbol{
                get { return targetEventRoutingId; }
            }
        }
    }
}
