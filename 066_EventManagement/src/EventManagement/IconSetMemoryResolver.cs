/*
 * Hosts an event destination that drives assigner controls bound to one input-table function when
 * it is fired with a boolean status. The regularity and number arrive from a memento or a settings
 * args through CopyToolbar, which rebuilds only when either value changes. Build tears down
 * existing controls, runs the base build and, for a nonzero regularity, creates and assigns one
 * control. Fire sends On or Off to each control, flipped when inverted, followed by Release.
 * Mementos and settings args capture the current values, while duplication args clear the
 * regularity and number but keep the inversion.
 */
using System.Collections.Generic;
using ProtoBuf;
using PRIRORA.RalneRen;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
    internal class IconSetMemoryResolver : EventDestinationHost
    {
        private const string controlNamePrefix = "AfvEventDestinationHost";
        #region TextFileSiteMemoryResolver

        /// <summary>
        /// Protobuf field numbers 1 to 3 hold the regularity, the number and the inversion flag;
        /// renumbering them stops previously serialised mementos from reading back correctly.
        /// </summary>
        [ProtoContract]
        public class TextFileSiteMemoryResolver : EventDestinationHostMemento
        {
            [ProtoMember(1)]
            private readonly AssignerRegularity regularity;
            [ProtoMember(2)]
            private readonly int regular;
            [ProtoMember(3)]
            private readonly bool inverted;

            /// <summary>
            /// Gives the protobuf serialiser a constructor to create the instance with before it
            /// sets the members.
            /// </summary>
            public TextFileSiteMemoryResolver()
            {
            }

            public TextFileSiteMemoryResolver(int eventRoutingId, int parentRoutingId, AssignerRegularity regularity, int regular, bool inverted)
                : base(eventRoutingId, parentRoutingId)
            {
                this.regularity = regularity;
                this.regular = regular;
                this.inverted = inverted;
            }

            public AssignerRegularity QuoteDisk
            {
                get { return regularity; }
            }

            public int SaveDrive
            {
                get { return regular; }
            }

            public bool OpenPage
            {
                get { return inverted; }
            }
        }
        #endregion

        protected AssignerRegularity urlInstance;
        protected int generatorCache;
        private bool inverted;

        /// <summary>
        /// Controls built for the current regularity and number, keyed by function id; Destroy
        /// empties it and Build refills it.
        /// </summary>
        protected Dictionary<NetworkFunctionId, EventAssignerControl> childSession =
            new Dictionary<NetworkFunctionId, EventAssignerControl>();

        public IconSetMemoryResolver(int eventRoutingId, int parentRoutingId)
            : base(eventRoutingId, parentRoutingId)
        { }

        public AssignerRegularity ClearDeployment
        {
            get { return urlInstance; }
        }

        public int DisconnectDomain
        {
            get { return generatorCache; }
        }

        public override void Build()
        {
            Destroy();

            base.Build();

            // With a zero regularity no control is created, so the dictionary stays empty and Fire
            // sends nothing.
            if (urlInstance != 0)
            {
                // The array has one element, so exactly one control is built, named with the
                // prefix plus the number; for example, number 3 gives "AfvEventDestinationHost3".
                foreach (int part in new[] { generatorCache })
                {
                    NetworkFunctionId id = new NetworkFunctionId("AFVFire", urlInstance, part, 0, AssignerFunctionLocation.InputTable);
                    EventAssignerControl control = new EventAssignerControl(new ControlId(IconSetMemoryResolver.controlNamePrefix + part, AssignerRegularity.EventAssignerControl, m_eventRoutingId, m_parentRoutingId));
                    Assigner.TheAssigner.AssignById(control, id, AssignerFunctionLocation.InputTable);
                    // Dictionary.Add throws on a duplicate key; the Destroy call at the start of
                    // Build clears the dictionary, so rebuilding with the same id does not hit
                    // this.
                    childSession.Add(id, control);
                }
            }
        }

        public override void Destroy()
        {
            foreach (EventAssignerControl control in childSession.Values)
            {
                // Each control is prepared for destruction before the dictionary is cleared, and
                // only then does the base cleanup run.
                control.PrepareForDestroy();
            }
            childSession.Clear();

            base.Destroy();
        }

        public void CopyToolbar(AssignerRegularity regularity, int regular)
        {
            // Only a change in either value triggers a rebuild, so repeating the same settings
            // keeps the existing controls and their assignments.
            if (this.urlInstance != regularity || generatorCache != regular)
            {
                generatorCache = regular;
                this.urlInstance = regularity;
                Build();
            }
        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            TextFileSiteMemoryResolver signalHostMemento = memento as TextFileSiteMemoryResolver;
            if (signalHostMemento != null)
            {
                // The inversion flag is stored before CopyToolbar and never causes a rebuild on
                // its own, because Fire reads it directly each time.
                inverted = signalHostMemento.OpenPage;
                CopyToolbar(signalHostMemento.QuoteDisk, signalHostMemento.SaveDrive);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            AfvEventDestinationSettingsValueEventArgs signalHostArgs = args as AfvEventDestinationSettingsValueEventArgs;
            if (signalHostArgs != null)
            {
                inverted = signalHostArgs.Inverted;
                CopyToolbar(signalHostArgs.Regularity, signalHostArgs.Regular);
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new TextFileSiteMemoryResolver(m_eventRoutingId, m_parentRoutingId, urlInstance, generatorCache, inverted);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new AfvEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, urlInstance, generatorCache, inverted);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // Duplicates keep the inversion but reset the regularity to SourceUndefined and the
            // number to 0, so the copy does not reuse this host's regularity and number.
            return new AfvEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, AssignerRegularity.SourceUndefined, 0, inverted);
        }

        protected override void Fire()
        {
            // Non-boolean statuses are ignored. For example, a true status with inverted set sends
            // Off and then Release to every control.
            if (CurrentStatus is BoolValueEventArgs)
            {
                bool value = (CurrentStatus as BoolValueEventArgs).BoolValue;

                if (inverted)
                {
                    value = !value;
                }

                foreach (var pair in childSession)
                {
                    pair.Value.Send(value ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off);
                    pair.Value.Send(SwitchValueEventArgs.Release);
                }
            }
        }
    }
}
