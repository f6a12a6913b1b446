/*
 * Hosts an event destination that drives one assigner control, addressed by a trigger regularity
 * and a pin. BuildDrive, ConfigureFromMemento and ConfigureFromEventArgs set this pair. Build then
 * tears down the old control, checks the pair against the path number map and registers a new
 * EventAssignerControl with the Assigner. Fire turns the current Boolean status, inverted if set,
 * into an On or Off switch value followed by Release. A handler on the path number map rebuilds
 * the host when its pair stops mapping, and the nested memento saves trigger, pin and inversion.
 */
using PRIRORA.EventManagement;
using PRIRORA.AssignerLib;
using System.Collections.Generic;
using ProtoBuf;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace EventManagement
{
   class DeviceEditorEditorSerializer : EventDestinationHost
    {
        private const string traceId = "AfvEventDestinationHost";

        /// <summary>
        /// The trigger regularity; NotSet means Build creates no control.
        /// </summary>
        protected AssignerRegularity cancelAvailable = AssignerRegularity.NotSet;

        /// <summary>
        /// The pin number used with cancelAvailable; it is reset to 0 together with the trigger
        /// when the pair is not valid.
        /// </summary>
        protected int containerDisposed;
        private bool m_isInverted;

        /// <summary>
        /// Controls created by Build, keyed by their function id; Destroy empties it, so Build can
        /// Add without duplicate keys.
        /// </summary>
        protected Dictionary<NetworkFunctionId, EventAssignerControl> generatorInstance =
            new Dictionary<NetworkFunctionId, EventAssignerControl>();

        public DeviceEditorEditorSerializer(int eventRoutingId, int parentRoutingId, SeverityTraceSource log) :
            base(eventRoutingId, parentRoutingId, log)
        {
            // PrepareForDeletion removes this subscription; until then the viewer's event holds a
            // reference to this host.
            PathNumMapViewer.TheViewer.MapChanged += PathNumberMapChangedHandler;
        }

        protected override string DebugTracableTypeName
        {
            get { return traceId; }
        }

        /// <summary>
        ///     gets the AFVTrigger
        /// </summary>
        public AssignerRegularity ListProcess
        {
            get { return cancelAvailable; }
        }

        /// <summary>
        ///     gets the Pin
        /// </summary>
        public int DeleteForm
        {
            get { return containerDisposed; }
        }

        public override void PrepareForDeletion()
        {
            base.PrepareForDeletion();

            PathNumMapViewer.TheViewer.MapChanged -= PathNumberMapChangedHandler;
        }

        /// <summary>
        /// The pair counts as valid when the viewer returns a display number other than -1 for it.
        /// </summary>
        private bool IsValid()
        {
            bool used = PathNumMapViewer.TheViewer.GetDisplayNumber(cancelAvailable, containerDisposed) !=
                        -1;

            return used;
        }

        private void PathNumberMapChangedHandler(object sender,
            AssignerRegularityEventArgs e)
        {
            // Only changes to this host's own regularity matter. If the pair no longer maps, Build
            // resets it to NotSet and 0, and the EventManager is asked to update the selected
            // module.
            if (e.Regularity == this.cancelAvailable &&
                !IsValid())
            {
                Build();
                Singleton<EventManager>.Instance.RequestUpdateSelectedModule(
                    m_eventRoutingId, m_parentRoutingId);
            }
        }

        public override void Build()
        {
            // Destroy runs first and releases the old controls, so a rebuild never leaves two of
            // them assigned.
            Destroy();

            base.Build();

            // An invalid pair is cleared before building, so the stored settings, the memento and
            // the settings args all show that nothing is assigned.
            if (!IsValid())
            {
                this.cancelAvailable = AssignerRegularity.NotSet;
                this.containerDisposed = 0;
            }

            // A control is built only when a trigger is set and the pin is at least
            // cancelAvailable.Min(); otherwise the dictionary stays empty and Fire sends nothing.
            if (this.cancelAvailable != AssignerRegularity.NotSet &&
                this.containerDisposed >= cancelAvailable.Min())
            {
                int a = this.containerDisposed;
                // The array holds only a, so exactly one control is built.
                foreach (int i in new int[] { a })
                {
                    var nfid = new NetworkFunctionId(
                        "AFVFire", this.cancelAvailable, i, 0,
                        AssignerFunctionLocation.Mapped);
                    // The control id joins traceId with the pin; for example, pin 5 gives
                    // "AfvEventDestinationHost5".
                    var ctrl = new EventAssignerControl(
                        new ControlId(traceId + i,
                            ControlCategory.AfvEventDestinationHost, m_eventRoutingId,
                            m_parentRoutingId));
                    Assigner.TheAssigner.AssignById(ctrl,
                        nfid, AssignerFunctionLocation.Mapped);

                    generatorInstance.Add(nfid, ctrl);
                }
            }
        }

        public override void Destroy()
        {
            foreach (var v in generatorInstance.Values)
            {
                v.PrepareForDestroy();
            }
            generatorInstance.Clear();
            base.Destroy();
        }

        public void BuildDrive(AssignerRegularity p_trigger,
            int p_pin)
        {
            // Rebuilds only when the trigger or the pin differs from the stored pair; a call with
            // the same values leaves the assigned control in place.
            if (this.cancelAvailable != p_trigger ||
                this.containerDisposed != p_pin)
            {
                this.containerDisposed = p_pin;
                this.cancelAvailable = p_trigger;
                Build();
            }
        }

        #region Configuration

        public override void ConfigureFromMemento(
            EventModuleHostMemento memento, Event owner)
        {
            var m = memento as ProcessScopeEditorSerializer;
            if (m != null)
            {
                // Inversion is set before BuildDrive and needs no rebuild, because Fire reads it
                // on every call.
                m_isInverted = m.GenerateComponent;

                BuildDrive(m.ViewStore,
                    m.CopyDevice);
            }
        }

        public override void ConfigureFromEventArgs(
            EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            var s = args as AfvEventDestinationSettingsValueEventArgs;
            if (s != null)
            {
                m_isInverted = s.Inverted;

                BuildDrive(s.Regularity, s.Regular);
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new ProcessScopeEditorSerializer(m_eventRoutingId, m_parentRoutingId,
                cancelAvailable, containerDisposed, m_isInverted);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new AfvEventDestinationSettingsValueEventArgs(
                m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, cancelAvailable,
                containerDisposed, m_isInverted);
        }

        public override EventModuleSettingsValueEventArgs
            CollateEventArgsForDuplication()
        {
            // A duplicate copies the enable state, status and inversion but starts with NotSet and
            // pin 0, so it is not bound to this host's control.
            return new AfvEventDestinationSettingsValueEventArgs(
                m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, AssignerRegularity.NotSet,
                0, m_isInverted);
        }
        #endregion

        #region Private Methods

        protected override void Fire()
        {
            // Fire does nothing unless the current status is a BoolValueEventArgs.
            if (CurrentStatus is BoolValueEventArgs)
            {
                var b = (CurrentStatus as BoolValueEventArgs).BoolValue;

                // With inversion, a true status sends Off and a false status sends On.
                if (m_isInverted)
                {
                    b = !b;
                }

                foreach (var v in generatorInstance)
                {
                    v.Value.Send(b
                        ? SwitchValueEventArgs.On
                        : SwitchValueEventArgs.Off);

                    // Release follows each On or Off, so every firing sends two values to each
                    // control.
                    v.Value.Send(SwitchValueEventArgs.Release);
                }
            }
        }
        #endregion

        /// <summary>
        /// Protobuf memento holding the trigger, pin and inversion as members 1 to 3;
        /// ConfigureFromMemento reads them back.
        /// </summary>
        [ProtoContract]
        public class ProcessScopeEditorSerializer : EventDestinationHostMemento
        {
            [ProtoMember(1)] private readonly AssignerRegularity m_trigger;

            [ProtoMember(2)] private readonly int m_pin;

            [ProtoMember(3)] private readonly bool m_isInverted;

            public ProcessScopeEditorSerializer()
            {}

            public ProcessScopeEditorSerializer(int p_eventRoutingId, int p_parentRoutingId,
                AssignerRegularity p_trigger, int p_pin, bool p_isInverted) :
                base(p_eventRoutingId, p_parentRoutingId)
            {
                m_trigger = p_trigger;
                m_pin = p_pin;
                m_isInverted = p_isInverted;
            }

            public AssignerRegularity ViewStore
            {
                get { return m_trigger; }
            }

            public int CopyDevice
            {
                get { return m_pin; }
            }

            public bool GenerateComponent
            {
                get { return m_isInverted; }
            }
        }
    }
}
