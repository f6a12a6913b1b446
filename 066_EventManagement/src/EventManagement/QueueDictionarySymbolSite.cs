using System;
using System.Collections.Generic;
using System.Diagnostics;
using ProtoBuf;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;

namespace EventManagement
{
    /// <summary>
    /// Collection of standard destination hosts.
    /// </summary>
    internal class QueueDictionarySymbolSite : EventDestinationHost
    {
        #region MEMBER VARS
        /// <summary>
        /// Current source used to trigger the gpio output
        /// </summary>
        private GpiSelriFen namesMap;

        /// <summary>
        /// Current state of the output. This variable is only
        /// used when the ActionType is set to RELEASE_TOGGLE, since
        /// it is the only type that actually needs to keep track of
        /// a previous state.
        /// </summary>
        private bool dataHandle;

        /// <summary>
        /// Gets the action.
        /// </summary>
        private GpiOutputAction rootCategory;

        /// <summary>
        /// Gets the whether the inverted.
        /// </summary>
        private bool managerCollection;

        /// <summary>
        /// Gets if module is routable or not
        /// </summary>
        private readonly bool sessionMap = true;
        #endregion

        #region CTOR
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">The id</param>
        /// <param name="parentRoutingId">Routing id of the parent.</param>
        public QueueDictionarySymbolSite(int activeSession, int parentLock, SeverityTraceSource optionsCache)
            : base(activeSession, parentLock, optionsCache)
        {
            // Defaults are a non-inverted pulse until a memento or event args say otherwise.
            rootCategory = GpiOutputAction.PULSE;
            managerCollection = false;
        }
        #endregion

        #region PROTECTED
        /// <summary>
        /// Debug name to be used in messages
        /// </summary>
        protected override string DebugTracableTypeName => "GpiOutputEventDestinationHost";

        /// <summary>
        /// Gets Determines whether the module can be routed.
        /// </summary>
        public override bool IsRoutable => sessionMap;

        /// <summary>
        /// Gets this routable.
        /// </summary>
        /// <returns>The Source used for routing. <see cref="IRoutable" /></returns>
        public override IRoutable GetRoutable()
        {
            // Null until Build has run, and again after Destroy.
            return namesMap;
        }
        /// <summary>
        /// Builds
        /// </summary>
        public override void Build()
        {
            Destroy();
            base.Build();
            // The source is created against the parent routing id with a single output, which is
            // the output 1 that Fire drives.
            namesMap = new GpiSelriFen(m_parentRoutingId, 1);
            // The range is keyed by this host's event routing id. Destroy rebuilds the same key to
            // deregister, so the id must not change between Build and Destroy.
            LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.logical, m_eventRoutingId) { Sources = new[] { namesMap } });
        }

        /// <summary>
        /// Destroy
        /// </summary>
        public override void Destroy()
        {
            // Skipped when Build never ran or the host was already destroyed, so calling Destroy
            // twice is harmless.
            if (namesMap != null)
            {
                LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.logical, m_eventRoutingId) { Sources = new[] { namesMap } });
                namesMap = null;
            }

            base.Destroy();
        }
        #endregion

        #region PUBLIC

        /// <summary>
        /// Fires when triggered
        /// </summary>
        /// <param name="forceStatusArgs">If passed in, forces the status of the destination host
        /// to whatever this is instead of its CurrentStatus</param>
        protected override void Fire(EventArgs forceStatusArgs = null)
        {
            // Unknown means "send nothing", and it stays that way for non-bool status and for
            // transitions the chosen action ignores.
            Gpo.State gpoState = Gpo.State.Unknown;
            if ((forceStatusArgs ?? CurrentStatus) is BoolValueEventArgs boolArgs)
            {
                // local var for readability
                var currentValue = boolArgs.BoolValue;
                // Bit toggle acts only on a true trigger: not inverted gives Assert and inverted
                // gives Deassert, while a false trigger sends nothing.
                if (rootCategory == GpiOutputAction.BIT_TOGGLE && currentValue)
                {
                    gpoState = managerCollection ? Gpo.State.Deassert : Gpo.State.Assert;
                }
                else if (rootCategory == GpiOutputAction.PULSE)
                {
                    // Not inverted: true gives Droop and false gives Pulse. Inverted: true gives
                    // Pulse and false gives Droop. Every trigger value sends something.
                    gpoState = (!managerCollection) ^ currentValue ? Gpo.State.Pulse : Gpo.State.Droop;
                }
                else if (rootCategory == GpiOutputAction.RELEASE_TOGGLE)
                {
                    // Acts only when the trigger differs from the inverted flag, which means true
                    // when not inverted and false when inverted.
                    if (managerCollection != currentValue)
                    {
                        // Alternates from the last state sent: if the last output was Droop or
                        // Deassert, this sends Pulse, otherwise Droop.
                        gpoState = dataHandle ? Gpo.State.Pulse : Gpo.State.Droop;
                    }
                }
                else if (rootCategory == GpiOutputAction.ASSERT || rootCategory == GpiOutputAction.DEASSERT)
                {
                    // Same gating as release toggle: acts on true when not inverted and on false
                    // when inverted.
                    if (managerCollection != currentValue)
                    {
                        // Assert without inversion and Deassert with inversion send Droop; the
                        // other two combinations send Pulse.
                        gpoState = rootCategory == GpiOutputAction.ASSERT && !managerCollection || rootCategory == GpiOutputAction.DEASSERT && managerCollection
                            ? Gpo.State.Droop
                            : Gpo.State.Pulse;
                    }
                }
            }

            // Needs Build to have created the source. When nothing is sent, the remembered state
            // is left as it was, so release toggle keeps alternating correctly.
            if (gpoState != Gpo.State.Unknown)
            {
                TraceEvent(TraceEventType.Information, 0, "Generating GPO Output");

                // send it out the gpi output
                namesMap.GenerateOutput(new GpoCollection(new List<Gpo> { new Gpo(1, gpoState) }));

                // and save whether the last state was high
                dataHandle = gpoState == Gpo.State.Droop || gpoState == Gpo.State.Deassert;
            }
        }

        /// <summary>
        /// Configures this Event destination host from the provided memento
        /// </summary>
        /// <param name="memento">The memento to configure from</param>
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            // Only stores the settings; the next Fire uses them, and nothing is rebuilt here.
            if (memento is DiskEditorSymbolSite gpiMemento)
            {
                rootCategory = gpiMemento.QuoteStore;
                managerCollection = gpiMemento.AddStub;
            }
        }

        /// <summary>
        /// Configures this Event destination host from the provided GalUserEventArgs
        /// </summary>
        /// <param name="args">The Event args to configure from</param>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);
            // The base settings are applied first, and other event args types change only the base
            // part.
            if (args is GpiEventDestinationSettingsValueEventArgs gpiWp)
            {
                rootCategory = gpiWp.Action;
                managerCollection = gpiWp.Inverted;
            }
        }

        /// <summary>
        /// Creates a memento of this EventDestinationHost from which it can be
        /// fully recreated later, using ConfigureFromMemento()
        /// </summary>
        /// <returns>The created memento</returns>
        public override EventModuleHostMemento CreateMemento()
        {
            // serialize and return
            return new DiskEditorSymbolSite(m_eventRoutingId, m_parentRoutingId, rootCategory, managerCollection);
        }

        /// <summary>
        /// Creates a GalUserEventArgs from this Event destination host from which it can be
        /// fully recreated later, using ConfigureFromEventArgs().
        /// </summary>
        /// <returns>The created GalUserEventArgs</returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new GpiEventDestinationSettingsValueEventArgs(
                m_eventRoutingId,
                m_parentRoutingId,
                IsEnabled,
                CurrentStatusBool,
                rootCategory,
                managerCollection);
        }

        /// <summary>
        /// Updates the data of this IStorableWithVersion based on the previous version provided.
        /// This is called prior to a version update, if the data version has changed.
        /// </summary>
        /// <param name="oldMajorVersion"></param>
        /// <param name="oldMinorVersion"></param>
        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            // Applies only to data saved at version 1.1 or earlier. The branches are else-if, so an
            // action changed here is not converted a second time in the same call.
            if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
            {
                // Update the settings to the new UI settings
                if (rootCategory == GpiOutputAction.BIT_ON)
                {
                    // The old bit-on becomes a non-inverted pulse.
                    rootCategory = GpiOutputAction.PULSE;
                    managerCollection = false;
                }
                else if (rootCategory == GpiOutputAction.BIT_OFF)
                {
                    // The old bit-off becomes an inverted pulse.
                    rootCategory = GpiOutputAction.PULSE;
                    managerCollection = true;
                }
                else if (rootCategory == GpiOutputAction.PULSE)
                {
                    // The old pulse meaning becomes a non-inverted bit toggle; this branch is
                    // reached only for data that was saved with PULSE.
                    rootCategory = GpiOutputAction.BIT_TOGGLE;
                    managerCollection = false;
                }
                else if (rootCategory == GpiOutputAction.DROOP)
                {
                    // The old droop becomes an inverted bit toggle.
                    rootCategory = GpiOutputAction.BIT_TOGGLE;
                    managerCollection = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Class for serializing a GpiOutputEventDestinationHost
        /// </summary>
        [ProtoContract]
        public class DiskEditorSymbolSite : EventDestinationHostMemento
        {
            /// <summary>
            /// Gets the The action to take
            /// </summary>
            [ProtoMember(1)]
            private readonly GpiOutputAction childCaption;

            /// <summary>
            /// Gets if inverted
            /// </summary>
            [ProtoMember(2)]
            private readonly bool versionMap;

            /// <summary>
            /// Default
            /// </summary>
            public DiskEditorSymbolSite()
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="optionsCache">The load event.</param>
            /// <param name="action">The action to take when firing.</param>
            /// <param name="managerCollection">Whether to invert the output when firing</param>
            /// <param name="isEnabled">If the source is enabled</param>
            public DiskEditorSymbolSite(int activeSession, int parentLock, GpiOutputAction optionsCache, bool managerCollection)
                : base(activeSession, parentLock)
            {
                // Tags 1 and 2 are the wire format of saved data, so their numbers must stay
                // fixed.
                childCaption = optionsCache;
                versionMap = managerCollection;
            }

            /// <summary>
            /// Gets the The action to take when firing
            /// </summary>
            public GpiOutputAction QuoteStore => childCaption;

            /// <summary>
            /// Gets whether to invert the gpo output
            /// </summary>
            public bool AddStub => versionMap;
        }
    }
}
