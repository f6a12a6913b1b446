/*
 * Turns a true boolean event into MIDI output. Build creates a MidiSelriFen for the parent routing
 * id and registers it in the local trigger registry under this event's routing id. Fire then hands
 * it a MidiOutputActionEventArgs built from the configured message and flag. Settings arrive
 * either as a NodeQueueActivityService memento or as MIDI settings event args, and CreateMemento
 * and CollateEventArgs rebuild those from the same two fields. Build calls Destroy first, so a
 * rebuild deregisters the earlier generator before a new one is registered.
 */
using ProtoBuf;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;

namespace EventManagement
{
    /// <summary>
	/// Fires a MIDI event through a MidiSelriFen when the destination receives a
	/// boolean value that meets the comparison criteria specified in the configuration
	/// of this destination.
	/// </summary>
    class ConnectionConverterActivityService : EventDestinationHost
	{
		#region Member Variables (Private)

        /// <summary>
        /// Constant true, so this destination always reports itself as routable, though GetRoutable
        /// returns null until Build has run.
        /// </summary>
        private readonly bool       dataCollection    = true;
        private MidiSelriFen    generatorHandle   = null;
        /// <summary>
        /// MIDI message sent on each Fire; it is set only by configuration and is null until then.
        /// </summary>
        private MidiMessage         childFilter       = null;
        /// <summary>
        /// Passed as the last argument of the MIDI output action; configuration fills it from
        /// SendToAllChannels or the memento's ShowContext, and it defaults to true.
        /// </summary>
        private bool                previousNode      = true;

		#endregion // Member Variables (Private)

		#region Constructors

		public ConnectionConverterActivityService(int categoryHeader, int containerInstance)
			: base(categoryHeader, containerInstance)
		{
		}

		#endregion // Constructors

		#region IRoutable Implementation

		public override bool IsRoutable
		{
			get { return dataCollection; }
        }

        public override IRoutable GetRoutable()
        {
            return generatorHandle;
        }

        #endregion // IRoutable Implementation

        #region EventDestinationHost Methods

        public override void Build()
		{
			// Deregisters any generator from an earlier build, so a rebuild does not leave the
			// previous one registered alongside the new one.
			Destroy();

			base.Build();

            generatorHandle = new MidiSelriFen(m_parentRoutingId);
            LocalTriggerIORegistry.Instance.RegisterRange(
                new TriggerSlotIORange(SubHostID.Host, m_eventRoutingId)
                {
                    Sources = new[] { generatorHandle }
                });
		}

        public override void Destroy()
        {
            if (generatorHandle != null)
            {
                // The range is rebuilt with the same host id, routing id and generator, so it
                // matches the one registered in Build.
                LocalTriggerIORegistry.Instance.DeregisterRange(
                    new TriggerSlotIORange(SubHostID.Host, m_eventRoutingId)
                    {
                        Sources = new[] { generatorHandle }
                    });
                generatorHandle = null;
            }

            base.Destroy();
        }

		#endregion // EventDestinationHost Methods

		#region EventDestinationHost Interface Methods

		protected override void Fire()
		{
			// Only a BoolValueEventArgs carrying true produces output; false values and other
			// status types are ignored.
			if (CurrentStatus is BoolValueEventArgs &&
                (CurrentStatus as BoolValueEventArgs).BoolValue)
			{
                var output = new MidiOutputActionEventArgs(childFilter,
                    true, true, previousNode);
                // The null-conditional call makes a Fire before Build, or after Destroy, do
                // nothing.
                generatorHandle?.GenerateOutput(output);
			}
		}

		public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento,
			Event owner)
		{
			// Mementos of any other type are ignored and leave the current settings; the new
			// values are used on the next Fire because Fire reads the fields directly.
			NodeQueueActivityService castedMemento =
				memento as NodeQueueActivityService;
			
			if (castedMemento != null)
			{
				childFilter = castedMemento.LoadTemplate;
                previousNode = castedMemento.ShowContext;
			}
		}

		public override void ConfigureFromEventArgs(
			EventModuleSettingsValueEventArgs args, Event owner)
		{
			MidiEventDestinationSettingsValueEventArgs castedArgs =
				args as MidiEventDestinationSettingsValueEventArgs;
			
			if (castedArgs != null)
			{
				childFilter = castedArgs.Message;
                previousNode = castedArgs.SendToAllChannels;
			}
		}

		public override EventModuleHost.EventModuleHostMemento CreateMemento()
		{
			// Stores the message and flag together with both routing ids, so ConfigureFromMemento
			// can restore them.
			return new NodeQueueActivityService(m_eventRoutingId, m_parentRoutingId,
				childFilter, previousNode);
		}
		
		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new MidiEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId,
				childFilter, previousNode);
		}

        #endregion // EventDestinationHost Interface Methods

        #region NodeQueueActivityService

        /// <summary>
        /// Protobuf form of the settings, with member 1 holding the MIDI message and member 2 the
        /// flag; the parameterless constructor lets the serializer create an empty instance.
        /// </summary>
        [ProtoContract]
        public class NodeQueueActivityService : EventDestinationHostMemento
        {
            [ProtoMember(1)]
            private readonly MidiMessage containerID;
            [ProtoMember(2)]
            private readonly bool activeMessage;

            public NodeQueueActivityService()
            {
            }

            public NodeQueueActivityService(int categoryHeader, int containerInstance,
                MidiMessage logCount, bool versionAvailable)
                : base(categoryHeader, containerInstance)
            {
                containerID = logCount;
                activeMessage = versionAvailable;
            }

            public MidiMessage LoadTemplate
            {
                get { return containerID; }
            }

            public bool ShowContext
            {
                get { return activeMessage; }
            }
        }

        #endregion // NodeQueueActivityService
    }
}
