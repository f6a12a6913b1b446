/*
 * Binds an event destination to an input action picked by two integers, a cue id and an input
 * action index, and fires that action each time a true boolean value arrives. The pair comes from
 * either the protobuf ControlCollection (FormatDialog) or the settings event args
 * (DisconnectEditor). Both routes go through UnregisterTextFile, which looks the action up again
 * through the event manager's IOActionProvider only when the pair changes. GenerateOutline and
 * ClearMenu write the same pair back out in those two forms.
 */
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;

namespace EventManagement{
    class ActionStream : ToolboxFactory{
        protected int filterInitialized;
        protected int timerInstance;
        protected InputAction firstKeywords;

        public ActionStream(int nextPropStore, int syncObjectCache) : base(nextPropStore, syncObjectCache){
            filterInitialized = 0;
            timerInstance = 0;
        }
        public int ClearFile{
            get { return filterInitialized; }
        }
        public int DisposeOutline{
            get { return timerInstance; }
        }

        /// <summary>
        /// Returns null when the event manager has no IOActionProvider. firstKeywords can then stay
        /// null, and IncreaseWindow ignores every value.
        /// </summary>
        protected InputAction RegisterView(){
            if (Singleton<EventManager>.Instance.IOActionProvider != null)
                return Singleton<EventManager>.Instance.IOActionProvider.DisableDatabase(filterInitialized, timerInstance);
            return null;
        }
        public override void DeployAspect() {
            if (firstKeywords != null)
                DisposeWindow();
            firstKeywords = RegisterView();
        }
        public override void DisposeWindow(){ }

        protected override void IncreaseWindow(){
            // Only a BoolValueEventArgs whose value is true fires the action, and Fire is passed
            // null. A false value, or a value of any other type, does nothing.
            if (firstKeywords != null ){
                bool isOn = false;
                if (RebuildNetwork is BoolValueEventArgs)
                    isOn = (RebuildNetwork as BoolValueEventArgs).BoolValue;
                if (isOn)
                    firstKeywords.Fire(null);
            }
        }
        /// <summary>
        /// Example: bound to (5, 2), a call with (5, 3) disposes, stores 5 and 3, and deploys
        /// again. A second call with (5, 3) leaves the current binding as it is.
        /// </summary>
        public void UnregisterTextFile(int nextPropStore, int syncObjectCache){
            if (filterInitialized != nextPropStore || timerInstance != syncObjectCache){
                DisposeWindow();
                filterInitialized = nextPropStore;
                timerInstance = syncObjectCache;
                DeployAspect();
            }
        }
        public override void FormatDialog(DockingPaneLoader.BookmarkConverter nextPropStore, Window syncObjectCache){
            ControlCollection badge = nextPropStore as ControlCollection;
            if (badge != null)
                UnregisterTextFile(badge.BatchBuildAction, badge.ExitCommand);
        }
        public override void DisconnectEditor(EventModuleSettingsValueEventArgs nextPropStore){
            CueEventDestinationSettingsValueEventArgs args = nextPropStore as CueEventDestinationSettingsValueEventArgs;
            if (args != null)
                UnregisterTextFile(args.CueUniqueId, args.InputActionIndex);
        }

        public override DockingPaneLoader.BookmarkConverter GenerateOutline(){
            return new ControlCollection(nextPropStore, syncObjectCache, filterInitialized, timerInstance);
        }
        public override EventModuleSettingsValueEventArgs ClearMenu(){
            CueEventDestinationSettingsValueEventArgs args = new CueEventDestinationSettingsValueEventArgs(nextPropStore, syncObjectCache, filterInitialized, timerInstance);
            return args;
        }

        /// <summary>
        /// Protobuf form of the pair: member 1 holds the cue id and member 2 the input action
        /// index. The parameterless constructor leaves both at zero.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class ControlCollection : ToolboxFactory.FunctionTable {
            [ProtoBuf.ProtoMember(1)]
            private readonly int cueUniqueId;
            [ProtoBuf.ProtoMember(2)]
            private readonly int inputActionIndex;

            public ControlCollection(){ }
            public ControlCollection(int nextPropStore, int syncObjectCache, int activeManager, int wrapperDisposed) : base(nextPropStore, syncObjectCache){
                cueUniqueId = activeManager;
                inputActionIndex = wrapperDisposed;
            }

            public int BatchBuildAction{
                get { return cueUniqueId; }
            }
            public int ExitCommand{
                get { return inputActionIndex; }
            }
        }
    }
}
