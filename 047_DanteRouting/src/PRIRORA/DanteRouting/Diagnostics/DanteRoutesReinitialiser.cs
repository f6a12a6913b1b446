/*
 * Listens for changes in which Dante audio endpoints are assigned to device terminal slots. For
 * each change it reinitialises the routes at the affected address through the base
 * RoutesReinitialiser, then passes the same event arguments on through a
 * change-of-routing-resource notifier. MEF builds it as a shared part, and the importing
 * constructor subscribes to the slot-assignment announcer straight away, so handling starts as
 * soon as composition creates the instance. The private nested class is exported as a shared
 * IChangeOfRoutingResourceNotifier, so importers of that interface can receive these forwarded
 * events.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.AutoAdjustment;

namespace PRIRORA.DanteRouting.Diagnostics
{
    /// <summary>
    /// Exported as a Dante routing init component. Its only work is done in the handler wired up by
    /// the constructor.
    /// </summary>
    [Export(typeof(IDanteRoutingInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Local")]
    internal sealed class DanteRoutesReinitialiser
        : RoutesReinitialiser<IDanteAudioSource, IDanteAudioDest>, IDanteRoutingInitComponent
    {
        #region Private Classes

        /// <summary>
        /// Simple event relay: it keeps a subscriber list and raises the event only when
        /// OnRoutingResourceChanged is called.
        /// </summary>
        [Export(typeof(IChangeOfRoutingResourceNotifier))]
        [PartCreationPolicy(CreationPolicy.Shared)]
        private class ChangeOfRoutingResourceNotifier : IChangeOfRoutingResourceNotifier
        {
            #region Private Fields

            /// <summary>
            /// Backing delegate for the explicit event accessors; it stays null until someone
            /// subscribes.
            /// </summary>
            private EventHandler<RegistrationEventArgs<Address>> _routingResourceChanged;

            #endregion
            #region Event Definitions

            /// <summary>
            /// The explicit accessors just combine the handler into the backing delegate or remove
            /// it.
            /// </summary>
            public event EventHandler<RegistrationEventArgs<Address>> RoutingResourceChanged
            {
                add    => _routingResourceChanged += value;
                remove => _routingResourceChanged -= value;
            }

            #endregion
            #region Event Generator Methods

            /// <summary>
            /// The null-conditional invoke makes raising with no subscribers a no-op. The sender
            /// passed to handlers is this notifier, not the reinitialiser.
            /// </summary>
            public void OnRoutingResourceChanged(RegistrationEventArgs<Address> eventArgs)
                => _routingResourceChanged?.Invoke(this, eventArgs);

            #endregion
        }

        #endregion
        #region Private Fields

        /// <summary>
        /// Imported notifier through which each handled slot-assignment change is republished.
        /// </summary>
        private readonly IChangeOfRoutingResourceNotifier _changeOfRoutingResourceNotifier;

        #endregion
        #region Constructors & Destructors

        /// <summary>
        /// Takes the registry only to pass it to the base class. The announcer is not stored, so
        /// this subscription is the only link to it.
        /// </summary>
        [ImportingConstructor]
        private DanteRoutesReinitialiser(DanteIORegistry                 registry,
                              IAnnouncesDeviceTerminalSlotAssignmentChanges deviceTerminalSlotAssignments,
                              IChangeOfRoutingResourceNotifier changeOfRoutingResourceNotifier)
            : base(registry)
        {
            _changeOfRoutingResourceNotifier    = changeOfRoutingResourceNotifier;
            deviceTerminalSlotAssignments.DeviceTerminalSlotAssignmentsChanged
                += HandleDeviceTerminalSlotAssignmentChange;
        }

        #endregion
        #region Event Handlers

        /// <summary>
        /// eventArgs.Item is the address whose terminal slot assignment changed.
        /// </summary>
        private void HandleDeviceTerminalSlotAssignmentChange(object                        sender,
                                                              RegistrationEventArgs<Address> eventArgs)
        {
            // Reinitialisation runs first, so notifier subscribers receive the event only after
            // the routes at that address have been rebuilt.
            HandleChangeOfRoutingResourceConfigurationAtAddress(eventArgs.Item);

            // The same event-args instance is forwarded unchanged.
            _changeOfRoutingResourceNotifier.OnRoutingResourceChanged(eventArgs);
        }

        #endregion
    }
}
