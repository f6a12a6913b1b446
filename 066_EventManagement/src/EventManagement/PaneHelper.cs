/*
 * Drives general-purpose output number 1 from boolean events. DeployAspect creates a TreeNodeQueue
 * from syncObjectCache and registers it in the LocalTriggerIORegistry as a GPI range keyed by
 * nextPropStore. DisposeWindow deregisters a range built the same way. IncreaseWindow turns each
 * value into a Gpo state chosen by the output action and the inverted flag, then sends it through
 * the node. Settings arrive from FileLoader or GpiEventDestinationSettingsValueEventArgs and
 * change only the action and flag, which take effect on the next value.
 */
using PRIRORA.GpiIO;
using ProtoBuf;
using PRIRORA.RoutingEngine;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;
using System.Collections.Generic;

namespace EventManagement {
    class PaneHelper : ToolboxFactory {
        private TreeNodeQueue gpoNode;
        private bool lastOn;
        /// <summary>
        /// Defaults to On without inversion until settings replace them.
        /// </summary>
        private GpiOutputAction outputAction = GpiOutputAction.On;
        private bool inverted = false;

        public PaneHelper(int nextPropStore, int syncObjectCache) : base(nextPropStore, syncObjectCache){}

        /// <summary>
        /// Exposes the node created by the latest DeployAspect, which is null before the first
        /// deploy.
        /// </summary>
        public override FormSetServerLayout ProcessTextFile() {
            return gpoNode;
        }
        public override void DeployAspect() {
            if (gpoNode != null)
                DisposeWindow();
            gpoNode = new TreeNodeQueue(syncObjectCache);

            LocalTriggerIORegistry registry = LocalTriggerIORegistry.Instance;
            TriggerSlotIORange range = new TriggerSlotIORange(SubHostID.GPI, nextPropStore);
            range.AttachNode = new[] { gpoNode };
            registry.RegisterRange(range);
        }
        public override void DisposeWindow() {
            LocalTriggerIORegistry registry = LocalTriggerIORegistry.Instance;
            TriggerSlotIORange range = new TriggerSlotIORange(SubHostID.GPI, nextPropStore);
            range.AttachNode = new[] { gpoNode };
            registry.DeregisterRange(range);
        }
        protected override void IncreaseWindow(){
            // Trace for On: not inverted, true gives Low and false gives High; inverted, true
            // gives High and false gives Low. ControlTally sends only when the value differs from
            // the inverted flag, and it reuses lastOn to pick High or Low. State None sends
            // nothing; it comes from a non-boolean value or from a value these rules skip.
            Gpo.State newState = Gpo.State.None;
            if (RebuildNetwork is BoolValueEventArgs){
                bool isOn = (RebuildNetwork as BoolValueEventArgs).BoolValue;
                // Pulse acts only on true: inverted gives Toggle, otherwise Pulse.
                if (outputAction == GpiOutputAction.Pulse && isOn != false)
                    newState = inverted ? Gpo.State.Toggle : Gpo.State.Pulse;
                else if (outputAction == GpiOutputAction.On)
                    newState = ((!inverted ^ isOn) ? Gpo.State.High : Gpo.State.Low);
                else if (outputAction == GpiOutputAction.ControlTally && inverted != isOn)
                    newState = lastOn ? Gpo.State.High : Gpo.State.Low;
            }
            if (newState != Gpo.State.None){
                gpoNode.NavigateImage(new GpoCollection(new List<Gpo>() { new Gpo(1, newState)}));
                // lastOn becomes true after Low or Toggle and false after High or Pulse.
                // ControlTally reads it on its next send.
                lastOn = ((newState == Gpo.State.Low) || (newState == Gpo.State.Toggle));
            }
        }
        public override void FormatDialog(DockingPaneLoader.BookmarkConverter nextPropStore, Window syncObjectCache){
            // Only the action and flag change here. The node and its registration are left as they
            // are.
            FileLoader stuff = nextPropStore as FileLoader;
            if (stuff != null){
                this.outputAction = stuff.CopyView;
                this.inverted = stuff.AllocateView;
            }
        }
        public override void DisconnectEditor(EventModuleSettingsValueEventArgs nextPropStore){
            GpiEventDestinationSettingsValueEventArgs args = nextPropStore as GpiEventDestinationSettingsValueEventArgs;
            if (args != null){
                this.outputAction = args.Action;
                this.inverted = args.Inverted;
            }
        }
        public override DockingPaneLoader.BookmarkConverter GenerateOutline(){
            return new FileLoader(nextPropStore, syncObjectCache, outputAction, inverted);
        }
        public override EventModuleSettingsValueEventArgs ClearMenu(){
            GpiEventDestinationSettingsValueEventArgs gedsvea = new GpiEventDestinationSettingsValueEventArgs(nextPropStore, syncObjectCache, outputAction, inverted);
            return gedsvea;
        }
        /// <summary>
        /// Upgrades settings saved at version 1.1 or earlier by remapping the old actions: None
        /// becomes On, ControlTally becomes inverted On, On becomes Pulse and Pulse becomes
        /// inverted Pulse.
        /// </summary>
        public override void SaveMenu(int nextPropStore, int syncObjectCache) {
            // Example: settings saved at version 1.0 with action On become Pulse, not inverted,
            // while settings saved at 1.2 keep On. The remap works in place, so running it twice
            // on the same old data turns On into Pulse and then into inverted Pulse.
            if (nextPropStore < 1 || (nextPropStore == 1 && syncObjectCache <= 1)) {
                if (outputAction == GpiOutputAction.None){
                    outputAction = GpiOutputAction.On;
                    inverted = false;
                } else if (outputAction == GpiOutputAction.ControlTally){
                    outputAction = GpiOutputAction.On;
                    inverted = true;
                } else if (outputAction == GpiOutputAction.On){
                    outputAction = GpiOutputAction.Pulse;
                    inverted = false;
                } else if (outputAction == GpiOutputAction.Pulse){
                    outputAction = GpiOutputAction.Pulse;
                    inverted = true;
                }
            }
        }
        /// <summary>
        /// Protobuf form of the two settings: member 1 is the output action and member 2 the
        /// inverted flag.
        /// </summary>
        [ProtoContract ]
        public class FileLoader : ToolboxFactory.FunctionTable {
            [ProtoMember(1)]
            private readonly GpiOutputAction action;
            [ProtoMember(2)]
            private readonly bool inverted;

            public FileLoader() { }
            public FileLoader(int nextPropStore, int syncObjectCache, GpiOutputAction activeManager, bool wrapperDisposed)
                : base(nextPropStore, syncObjectCache) {
                action = activeManager;
                inverted = wrapperDisposed;
            }

            public GpiOutputAction CopyView {
                get { return action; }
            }
            public bool AllocateView {
                get { return inverted; }
            }
        }
    }
}
