/*
 * Acts as an event destination that mirrors its boolean driving status onto the displays of
 * another event's trigger function. The target is identified by an event routing id that starts as
 * this destination's own id. A saved OutlineDesigner memento or settings event args can replace
 * it, and each replacement rebuilds. Build asks the event manager singleton for the function
 * matching that id and keeps it, Fire sends LED on or off to it, and Destroy drops the reference.
 */
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    class PluginStream : EventDestinationHost
    {
        /// <summary>
        /// A positive value selects a target; zero or a negative value clears the target on the
        /// next Build.
        /// </summary>
        private int targetEventRoutingId;

        private EventTriggerAssignerFunction targetFunction;

        public PluginStream(int eventRoutingId, int parentRoutingId) : base(eventRoutingId, parentRoutingId)
        {
            targetEventRoutingId = eventRoutingId;
        }
        public override void Build()
        {
            base.Build();
            // The target is looked up for the current routing id on every build.
            if (targetEventRoutingId > 0)
            {
                // The returned function becomes the target; if it is null, Fire sends nothing.
                targetFunction = Singleton<EventManager>.Instance.UnregisterPackageAndClearCommand(targetEventRoutingId);
            }
            else if ((targetFunction != null) && (targetEventRoutingId <= 0))
            {
                targetFunction = null;
            }
        }
        public override void Destroy()
        {
            // Only the reference is dropped; no LED value is sent to the target here.
            targetFunction = null;
            base.Destroy();
        }
        protected override void Fire()
        {
            if (CurrentStatus is BoolValueEventArgs)                // make sure its a Bool as we should be driven by a Control Value Update
            {
                bool status = (CurrentStatus as BoolValueEventArgs).BoolValue;
                if (targetFunction != null)
                {
                    // True maps to LED on and false to LED off, so the target's displays follow
                    // the status both ways.
                    targetFunction.SendToDisplays(status ? LedValueEventArgs.On : LedValueEventArgs.Off);
                }
            }
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            OutlineDesigner remoteDestinationMemento = memento as OutlineDesigner;
            if (remoteDestinationMemento != null)
            {
                targetEventRoutingId = remoteDestinationMemento.TargetEventRoutingId;
                Build();
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args)
        {
            UserKeyTallyEventDestinationSettingsValueEventArgs remoteDestinationArgs = args as UserKeyTallyEventDestinationSettingsValueEventArgs;
            if (remoteDestinationArgs != null)
            {
                targetEventRoutingId = remoteDestinationArgs.TargetEventRoutingId;
                Build();
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new OutlineDesigner(m_eventRoutingId, m_parentRoutingId, targetEventRoutingId);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            UserKeyTallyEventDestinationSettingsValueEventArgs newArgs = new UserKeyTallyEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, targetEventRoutingId);
            return newArgs;
        }

        /// <summary>
        /// Protobuf contract holding only the target routing id, under member number 1. The
        /// parameterless constructor serves deserialization.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class OutlineDesigner : EventDestinationHostMemento
        {
            public OutlineDesigner() { }
            public OutlineDesigner(int eventRoutingId, int parentRoutingId, int targetEventRoutingId)
                : base(eventRoutingId, parentRoutingId)
            {
                this.targetEventRoutingId = targetEventRoutingId;
            }
            public int TargetEventRoutingId
            {
                get { return targetEventRoutingId; }
            }
            [ProtoBuf.ProtoMember(1)]
            private readonly int targetEventRoutingId;
        }
    }

}
