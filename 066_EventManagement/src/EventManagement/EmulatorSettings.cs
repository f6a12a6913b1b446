/*
 * Turns a boolean event into emulated switch messages on a network function. DeployAspect creates
 * one EventAssignerControl per function id and assigns it through Assigner.TheAssigner.
 * IncreaseWindow maps each value through the configured FunctionDestinationOption to On, Off or
 * Press-and-Release messages. The function id, display name, option and the flag that widens the
 * target to every regular arrive from IconToken or from
 * FunctionEventDestinationSettingsValueEventArgs, and both paths call DeployAspect to rebuild the
 * emulators. Emulators live in handlerDisposed, keyed by the function id they drive, and
 * DisposeWindow releases them before each rebuild. Before each send, IsEmulatedBySource skips ids
 * that a function event source of the same event module also uses.
 */
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EventManagement {
    class EmulatorSettings : ToolboxFactory {
        /// <summary>
        /// Emulator control names are this prefix plus the regular number, so regular 3 gives
        /// FunctionEventDestinationHost3.
        /// </summary>
        private const string hostNamePrefix = "FunctionEventDestinationHost";
        protected NetworkFunctionId idHandle;
        protected string nextLock;
        protected FunctionDestinationOption line;
        protected bool syncObjectAvailable;
        /// <summary>
        /// Holds the emulators created by the latest DeployAspect. Dictionary.Add throws on a
        /// repeated key, so each function id may appear only once per deploy.
        /// </summary>
        protected Dictionary<NetworkFunctionId, EventAssignerControl> handlerDisposed = new Dictionary<NetworkFunctionId, EventAssignerControl>();
        private bool lastState;

        public EmulatorSettings(int nextPropStore, int syncObjectCache) : base(nextPropStore, syncObjectCache){
            line = FunctionDestinationOption.ON;
        }

        public override void DeployAspect() {
            DisposeWindow();
            // Nothing is assigned without a function id whose regularity and location are both
            // set. The DisposeWindow call above still runs first, so clearing the id leaves no
            // emulators at all.
            if (idHandle != null && idHandle.Regularity != AssignerRegularity.None && idHandle.Location != AssignerFunctionLocation.None){
                int regular = idHandle.Regular;
                IEnumerable<int> regulars;
                // With the all-regulars flag off, only the id's own regular is used and the id is
                // reused unchanged. With it on, one id is built per regular that AllRegulars
                // returns for the regularity, keeping the name, index and location.
                if (!syncObjectAvailable)
                    regulars = new int[] { regular };
                else
                    regulars = AssignerRegularityHelper.AllRegulars(idHandle.Regularity);
                foreach (int i in regulars){
                    NetworkFunctionId fId;
                    fId = syncObjectAvailable ? new NetworkFunctionId(idHandle.Name, idHandle.Regularity, i, idHandle.Index, idHandle.Location) : idHandle;
                    var cId = new ControlId(hostNamePrefix + i, AssignerRegularity.Emulation, nextPropStore, syncObjectCache);
                    EventAssignerControl emulator = new EventAssignerControl(cId);
                    Assigner.TheAssigner.AssignById(emulator, fId, idHandle.Location);
                    handlerDisposed.Add(fId, emulator);
                }
            }
        }
        public override void DisposeWindow(){
            foreach (EventAssignerControl eac in handlerDisposed.Values)
                eac.PrepareForDestroy();
            handlerDisposed.Clear();
        }

        private bool IsEmulatedBySource(NetworkFunctionId nextPropStore){
            // this.nextPropStore is the base field used to find the event module. The parameter of
            // the same name is the function id being checked.
            Window eventModule = Singleton<EventManager>.Instance.ConnectOutline(this.nextPropStore);
            if (eventModule != null){
                var ees = eventModule.SourceManager.ExitActivator(EventSourceType.Function);
                // Returns true on the first function source whose settings carry an equal
                // FunctionId. Having no event module, or finding no match, gives false.
                foreach (TeltanexStack es in ees){
                    EmulatorConverter fes = es.SortReference as EmulatorConverter;
                    if (fes != null){
                        FunctionEventSourceSettingsValueEventArgs args = fes.ClearMenu() as FunctionEventSourceSettingsValueEventArgs;
                        if (args != null && args.FunctionId.Equals(nextPropStore))
                            return true;
                    }
                }
            }
            return false;
        }
        protected override bool TestClient(){
            // With the all-regulars flag set, this returns true even when a source uses the
            // configured id. Otherwise it returns true only when no source uses it.
            bool isEmulated = IsEmulatedBySource(idHandle);
            return (syncObjectAvailable || !isEmulated); //if this si all reg, then all are allowed
        }
        protected override void IncreaseWindow(){
            if (RebuildNetwork is BoolValueEventArgs){
                bool isOn = (RebuildNetwork as BoolValueEventArgs).BoolValue;
                // ON follows the value, OFF inverts it, and PULSE, ONHOLD and OFFHOLD react only
                // to true. For example, a false value under OFF sends On to each emulator, while
                // under PULSE it sends nothing. An option outside these five, such as NONE, sends
                // nothing.
                switch (line) {
                    case FunctionDestinationOption.ON:
                        SendState(isOn);
                        break;
                    case FunctionDestinationOption.OFF:
                        SendState(!isOn);
                        break;
                    case FunctionDestinationOption.PULSE:
                        if (isOn) SendPulse();
                        break;
                    case FunctionDestinationOption.ONHOLD:
                        if (isOn) SendOn();
                        break;
                    case FunctionDestinationOption.OFFHOLD:
                        if (isOn) SendOff();
                        break;
                }
            }
        }
        public override void FormatDialog(DockingPaneLoader.BookmarkConverter nextPropStore, Window syncObjectCache){
            IconToken queueToken = nextPropStore as IconToken;
            if (queueToken != null){
                this.idHandle = queueToken.CleanContext;
                this.nextLock = queueToken.ViewComponent;
                this.line = queueToken.OpenDockingPane;
                this.syncObjectAvailable = queueToken.ClearContext;
                DeployAspect();
            }
        }
        public override void DisconnectEditor(EventModuleSettingsValueEventArgs nextPropStore){
            FunctionEventDestinationSettingsValueEventArgs fedsvea = nextPropStore as FunctionEventDestinationSettingsValueEventArgs;
            if (fedsvea != null){
                this.idHandle = fedsvea.FunctionId;
                this.nextLock = fedsvea.DisplayName;
                this.line = fedsvea.Option;
                this.syncObjectAvailable = fedsvea.IgnoreRegular;
                DeployAspect();
            }
        }
        public override DockingPaneLoader.BookmarkConverter GenerateOutline(){
            return new IconToken(nextPropStore, syncObjectCache, idHandle, nextLock, line, syncObjectAvailable);
        }
        public override EventModuleSettingsValueEventArgs ClearMenu(){
            FunctionEventDestinationSettingsValueEventArgs args = new FunctionEventDestinationSettingsValueEventArgs(nextPropStore, syncObjectCache, idHandle,
                nextLock, line, syncObjectAvailable);
            return args;
        }

        private void SendPulse(){
            // Each emulator whose id is not also used by a function event source gets Press, then
            // Release. lastState flips once per call, not once per emulator.
            foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> kvp in handlerDisposed) {
                if (!IsEmulatedBySource(kvp.Key)) {
                    kvp.Value.Send(SwitchValueEventArgs.Press);
                    kvp.Value.Send(SwitchValueEventArgs.Release);
                }
            }
            lastState = !lastState;
        }
        private void SendOn() {
            foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> kvp in handlerDisposed) {
                if (!IsEmulatedBySource(kvp.Key)) {
                    // On is followed by Release, as in SendOff, for every emulator that
                    // IsEmulatedBySource does not skip.
                    kvp.Value.Send(SwitchValueEventArgs.On);
                    kvp.Value.Send(SwitchValueEventArgs.Release);
                }
            }
            lastState = true;
        }
        private void SendOff() {
            foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> kvp in handlerDisposed) {
                if (!IsEmulatedBySource(kvp.Key)) {
                    kvp.Value.Send(SwitchValueEventArgs.Off);
                    kvp.Value.Send(SwitchValueEventArgs.Release);
                }
            }
            lastState = false;
        }
        private void SendState(bool nextPropStore) {
            if (nextPropStore)
                SendOn();
            else
                SendOff();
        }
        /// <summary>
        /// Upgrades settings saved at version 1.1 or earlier: an option of NONE becomes PULSE.
        /// </summary>
        public override void SaveMenu(int nextPropStore, int syncObjectCache) {
            // Example: a saved version of 1.1 or 0.5 with NONE becomes PULSE. Version 1.2 or 2.0
            // keeps NONE, which IncreaseWindow then ignores.
            if ((nextPropStore < 1 || (nextPropStore == 1 && syncObjectCache <= 1)) && line == FunctionDestinationOption.NONE) {
                line = FunctionDestinationOption.PULSE;
            }
        }
        /// <summary>
        /// Stores the NetworkFunctionId field by field as protobuf members 1 to 5, next to the
        /// display name, option and all-regulars flag in members 6 to 8.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class IconToken : ToolboxFactory.FunctionTable {
            [ProtoBuf.ProtoMember(1)]
            private readonly string functionName;
            [ProtoBuf.ProtoMember(2)]
            private readonly AssignerRegularity regularity;
            [ProtoBuf.ProtoMember(3)]
            private readonly int regular;
            [ProtoBuf.ProtoMember(4)]
            private readonly int index;
            [ProtoBuf.ProtoMember(5)]
            private readonly AssignerFunctionLocation location;
            [ProtoBuf.ProtoMember(6)]
            private readonly string displayName;
            [ProtoBuf.ProtoMember(7)]
            private readonly FunctionDestinationOption option;
            [ProtoBuf.ProtoMember(8)]
            private readonly bool ignoreRegular;

            public IconToken(){ }
            public IconToken(int nextPropStore, int syncObjectCache, NetworkFunctionId activeManager, string wrapperDisposed, 
                FunctionDestinationOption firstName, bool filterInitialized) : base(nextPropStore, syncObjectCache){
                // A null id is stored as a null name, with None or 0 in the other id fields.
                // CleanContext turns a null name back into a null id, so a missing id survives the
                // round trip.
                functionName = activeManager == null ? null : activeManager.Name;
                regularity = activeManager == null ? AssignerRegularity.None 
                    : activeManager.Regularity;
                regular = activeManager == null ? 0 : activeManager.Regular;
                index = activeManager == null ? 0 : activeManager.Index;
                location = activeManager == null ? AssignerFunctionLocation.None 
                    : activeManager.Location;
                displayName = wrapperDisposed;
                option = firstName;
                ignoreRegular = filterInitialized;
            }

            public NetworkFunctionId CleanContext{
                get { return functionName == null ? null : new NetworkFunctionId(functionName, 
                    regularity, regular, index, location); }
            }
            public string ViewComponent{
                get { return displayName; }
            }
            public FunctionDestinationOption OpenDockingPane{
                get { return option; }
            }
            public bool ClearContext{
                get { return ignoreRegular; }
            }
        }
    }
}
