/*
 * Drives a single GPO from boolean events. Build creates a GpiSelriFen for the parent routing id
 * and registers it under this event's routing id. Fire picks a Gpo.State for output 1 from the
 * configured GpiOutputAction, the inversion flag and the incoming value, sends it, and remembers
 * whether the output was left on. Settings come from a memento or from settings event args and are
 * used on the next Fire. UpdateData remaps the actions stored by data of version 1.1 or older.
 */
using ProtoBuf;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.IO;
using System;
using System.Collections.Generic;

namespace EventManagement
{
    /// <summary>
	/// Fires a GPO trigger via a GpiSelriFen when the destination receives a boolean
	/// value that meets the comparison criteria specified in the configuration of this
	/// destination.
	/// </summary>
    class PartitionServiceActivityService : EventDestinationHost
    {
        #region Member Variables (Private)

        /// <summary>
        /// Constant true, so the destination always reports itself as routable.
        /// </summary>
        private readonly bool   dataCollection   = true;
        private GpiSelriFen generatorHandle  = null;
        /// <summary>
        /// Whether the last state sent was On or Falling; TogglePulsed reads it to alternate.
        /// </summary>
        private bool            userDataCount    = false;
        private GpiOutputAction optionsInstance  = GpiOutputAction.ToggleNoPulse;
        /// <summary>
        /// Inversion flag, which flips either the sense of the incoming value or the pulse edge,
        /// depending on the action.
        /// </summary>
        private bool            versionAvailable = false;

        #endregion // Member Variables (Private)

        #region Constructors

        public PartitionServiceActivityService(int categoryHeader, int containerInstance)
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
			Destroy();

			base.Build();

            // The selrifen is created on each Build and registered under this event's routing
            // id; Destroy deregisters it before a new one replaces it.
            generatorHandle = new GpiSelriFen(m_parentRoutingId, 1);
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

		#region EventDestinationHostInterfaceMethods

		protected override void Fire()
		{
            // None means nothing is sent and the remembered on-state is kept.
            Gpo.State state = Gpo.State.None;
            if (CurrentStatus is BoolValueEventArgs)
			{
                bool value = (CurrentStatus as BoolValueEventArgs).BoolValue;
                if (optionsInstance == GpiOutputAction.PulseOnEngaged && value)
                {
                    // PulseOnEngaged sends an edge only on true, Rising normally and Falling when
                    // inverted; false sends nothing.
                    state = (versionAvailable) ? Gpo.State.Falling : Gpo.State.Rising;
                }
                else if (optionsInstance == GpiOutputAction.ToggleNoPulse)
                {
                    // ToggleNoPulse follows the value XOR the flag; for example, true with the
                    // flag false gives On, and with the flag true gives Off.
                    state = (versionAvailable != value) ? Gpo.State.On : Gpo.State.Off;
                }
                else if (optionsInstance == GpiOutputAction.TogglePulsed)
                {
                    // TogglePulsed acts only when the value differs from the flag, then
                    // alternates: Off if the last send left the output on, otherwise On.
                    if (versionAvailable != value)
                    {
                        state = (userDataCount) ? Gpo.State.Off : Gpo.State.On;
                    }
                }
                else if (optionsInstance == GpiOutputAction.PulseOnEngagedNoToggle ||
                    optionsInstance == GpiOutputAction.PulseOnReleaseNoToggle)
                {
                    // The value must differ from the flag. With the flag false this means true,
                    // giving On for PulseOnEngagedNoToggle and Off for PulseOnReleaseNoToggle;
                    // with the flag true it means false, and the results swap.
                    if (versionAvailable != value)
                    {
                        state = ((optionsInstance == GpiOutputAction.PulseOnEngagedNoToggle &&
                                !versionAvailable) ||
                            (optionsInstance == GpiOutputAction.PulseOnReleaseNoToggle &&
                                versionAvailable)) ?
                            Gpo.State.On : Gpo.State.Off;
                    }
                }
			}
            if (state != Gpo.State.None)
            {
                generatorHandle.GenerateOutput(new GpoCollection(new List<Gpo>
                    { new Gpo(1, state) }));
                // Records On or Falling as leaving the output on, and Off or Rising as leaving it
                // off, for the next TogglePulsed decision.
                userDataCount = (state == Gpo.State.On || state == Gpo.State.Falling);
            }
		}

		public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento,
			Event owner)
		{
			QueueContextActivityService castedMemento =
				memento as QueueContextActivityService;
			
			// Other memento types are ignored; no rebuild happens, because Fire reads these fields
			// directly.
			if (castedMemento != null)
			{
                optionsInstance = castedMemento.SelectProject;
                versionAvailable = castedMemento.TestToolbox;
			}
		}

		public override void ConfigureFromEventArgs(
			EventModuleSettingsValueEventArgs args, Event owner)
		{
			GpiEventDestinationSettingsValueEventArgs castedArgs =
				args as GpiEventDestinationSettingsValueEventArgs;
			
			if (castedArgs != null)
			{
                optionsInstance = castedArgs.Action;
                versionAvailable = castedArgs.Inverted;
			}
		}

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new QueueContextActivityService(m_eventRoutingId,
                m_parentRoutingId, optionsInstance, versionAvailable);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new GpiEventDestinationSettingsValueEventArgs(m_eventRoutingId,
                m_parentRoutingId, optionsInstance, versionAvailable);
        }

        #endregion // EventDestinationHostInterfaceMethods

        #region Event Management Version Control

        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            // For version 1.1 or older, None becomes ToggleNoPulse, TogglePulsed becomes inverted
            // ToggleNoPulse, ToggleNoPulse becomes PulseOnEngaged, and PulseOnEngaged becomes
            // inverted PulseOnEngaged; other actions keep their values.
            if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
            {
                switch (optionsInstance)
                {
                    case GpiOutputAction.None:
                        optionsInstance = GpiOutputAction.ToggleNoPulse;
                        versionAvailable = false;
                        break;
                    case GpiOutputAction.TogglePulsed:
                        optionsInstance = GpiOutputAction.ToggleNoPulse;
                        versionAvailable = true;
                        break;
                    case GpiOutputAction.ToggleNoPulse:
                        optionsInstance = GpiOutputAction.PulseOnEngaged;
                        versionAvailable = false;
                        break;
                    case GpiOutputAction.PulseOnEngaged:
                        optionsInstance = GpiOutputAction.PulseOnEngaged;
                        versionAvailable = true;
                        break;
                }
            }
        }

        #endregion // Event Management Version Control

        #region QueueContextActivityService

        /// <summary>
        /// Protobuf form of the settings, with member 1 holding the action and member 2 the
        /// inversion flag.
        /// </summary>
        [ProtoContract]
        public class QueueContextActivityService : EventDestinationHostMemento
        {
            [ProtoMember(1)]
            private readonly GpiOutputAction versionMap;
            [ProtoMember(2)]
            private readonly bool parentOutput;

            public QueueContextActivityService()
            {
            }

            public QueueContextActivityService(int categoryHeader, int containerInstance,
                GpiOutputAction logCount, bool versionAvailable)
                : base(categoryHeader, containerInstance)
            {
                versionMap = logCount;
                parentOutput = versionAvailable;
            }

            public GpiOutputAction SelectProject
            {
                get { return versionMap; }
            }

            public bool TestToolbox
            {
                get { return parentOutput; }
            }
        }

        #endregion // QueueContextActivityService
    }
}
