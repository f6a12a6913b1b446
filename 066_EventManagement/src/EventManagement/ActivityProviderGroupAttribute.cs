/*
 * Forwards boolean event status to displays as LED on or off, through a trigger that the
 * EventManager singleton returns for a target provider id. The target id starts as the destination
 * host id. Restoring from a memento or from settings args replaces it and calls Build, which
 * fetches the trigger again. Fire then uses whatever trigger Build left behind. CreateMemento and
 * CollateEventArgs carry the target id out again so that it can be saved or edited, and the
 * duplication variant substitutes this host's event routing id.
 */
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    internal class ActivityProviderGroupAttribute : EventDestinationHost
    {
        /// <summary>
        /// Provider id whose trigger Build fetches. Any value of zero or below means no trigger is
        /// fetched.
        /// </summary>
        int targetProviderID;

        /// <summary>
        /// Set only by Build and cleared by Build or Destroy. While it is null, Fire sends nothing.
        /// </summary>
        EventTriggerAssignerFunction displayTrigger = null;

        public ActivityProviderGroupAttribute(int destinationHostId, int eventRoutingId, SeverityTraceSource traceSource)
            : base(destinationHostId, eventRoutingId, traceSource)
        {
            targetProviderID = destinationHostId;
        }

        public override void Build()
        {
            base.Build();

            // The trigger is looked up for the current positive target id, so a changed target id
            // takes effect on the next Build.
            if (targetProviderID > 0)
            {
                displayTrigger = Singleton<EventManager>.Instance.CleanAddinAndClearServer(targetProviderID);
            }
            else if (displayTrigger != null && targetProviderID <= 0)
            {
                // A target id that is not positive drops any trigger fetched earlier, so a target
                // cleared to 0 stops LED output after the next Build.
                displayTrigger = null;
            }
        }

        public override void Destroy()
        {
            // Dropped before base teardown, so a Fire that comes after Destroy has no trigger to
            // send through.
            displayTrigger = null;

            base.Destroy();
        }

        protected override void Fire()
        {
            // Only boolean status produces output, and every other status type is ignored. A false
            // value still sends, unlike the MIDI destination.
            if (CurrentStatus is BoolValueEventArgs)
            {
                bool value = (CurrentStatus as BoolValueEventArgs).BoolValue;

                if (displayTrigger != null)
                {
                    // True maps to LedValueEventArgs.On and false to Off. For example, a status of
                    // false sends Off to the displays.
                    displayTrigger.SendToDisplays(value ? LedValueEventArgs.On : LedValueEventArgs.Off);
                }
            }
        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            MenuQueueGroupAttribute tallyMemento = memento as MenuQueueGroupAttribute;
            // Mementos of any other type are ignored, leaving the target and trigger as they were.
            if (tallyMemento != null)
            {
                targetProviderID = tallyMemento.AddMethod;
                // Rebuilds so that the trigger matches the restored target id straight away.
                Build();
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            UserKeyTallyEventDestinationSettingsValueEventArgs tallyArgs = args as UserKeyTallyEventDestinationSettingsValueEventArgs;
            if (tallyArgs != null)
            {
                targetProviderID = tallyArgs.TargetEventRoutingId;
                // Same rebuild as the memento path, using the target routing id from the settings
                // args.
                Build();
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new MenuQueueGroupAttribute(m_eventRoutingId, m_parentRoutingId, targetProviderID);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new UserKeyTallyEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, targetProviderID);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // When duplicating, we don't want to duplicate who our target tally is.
            return new UserKeyTallyEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_eventRoutingId);
        }

        /// <summary>
        /// MenuQueueGroupAttribute tally memento.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class MenuQueueGroupAttribute : EventDestinationHostMemento
        {
            /// <summary>
            /// Serialized as protobuf field 1 and read back through AddMethod when the memento is
            /// applied.
            /// </summary>
            [ProtoBuf.ProtoMember(1)]
            private readonly int tallyId;

            /// <summary>
            /// Empty constructor so the serializer can create an instance before it fills tallyId.
            /// </summary>
            public MenuQueueGroupAttribute()
            {
            }

            public MenuQueueGroupAttribute(int destinationHostId, int eventRoutingId, int tallyId)
                : base(destinationHostId, eventRoutingId)
            {
                this.tallyId = tallyId;
            }

            public int AddMethod
            {
                get
                {
                    return tallyId;
                }
            }
        }
    }
}
