/*
 * Sets a device's local ownership automatically: when the first local controller attaches it
 * requests CompetitorLockout, and when the last detaches it requests NotTaken. The constructor
 * subscribes to the attachment reporter at once if one is registered, or else waits for the
 * provider's registration event and subscribes then. Each request passes through
 * SetLocalOwnershipState, which lets any imported inhibitor veto it and only acts when the
 * device's ownership context and parameter exist and the current state is one of the permitted
 * ones.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice.Ownership;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;
    using PRIRORA.TempestDante.JalveVik.Ownership;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Platform.Composition;

    /// <summary>
    /// Automatically takes local ownership of a device when the first local controller attaches
    /// and releases it when the last local controller detaches.
    /// </summary>
    /// <seealso cref="PRIRORA.UtilsLib.Platform.Composition.ServerBootstrapComponent" />
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AutomaticLocalOwnership : ServerBootstrapComponent
    {
         #region Fields

        private readonly ILooksUpOwnershipContext ownershipContextLookup;

        private readonly HashSet<IInhibitsAutomaticLocalOwnership>
            inhibitors;

        #endregion
        #region Constructors and Destructors

        /// <summary>
        /// Imported inhibitors are copied into a HashSet, so a duplicate instance is consulted
        /// once.
        /// </summary>
        [ImportingConstructor]
        private AutomaticLocalOwnership(
            [ImportMany] IEnumerable<IInhibitsAutomaticLocalOwnership> inhibitors,
            ILooksUpOwnershipContext ownershipContextLookup)
        {
            this.inhibitors = new HashSet<IInhibitsAutomaticLocalOwnership>(inhibitors);
            this.ownershipContextLookup = ownershipContextLookup;

            // The reporter may not exist yet when this shared part is created; without the
            // registration path the attach and detach handlers would never be subscribed in that
            // case.
            if (ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment == null)
            {
                ReportsLocalControllerAttachmentProvider.ProviderRegistered += OnProviderRegistered;
            }
            else
            {
                SubscribeToControllerAttachment(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment);
            }
        }

        #endregion
        #region Static Fields

        private static readonly TraceSource traceSource =
            new SeverityTraceSource(
                "TempestDante.IODevice.Ownership.AutomaticLocalOwnership",
                SourceLevels.Information);

        #endregion
        #region  Methods

        private void OnProviderRegistered(object sender, EventArgs e)
        {
            PriroraAssert.Assert(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment != null);

            // Removing the handler first makes this a one-time hand-off, so a later registration
            // event does not subscribe the handlers a second time.
            ReportsLocalControllerAttachmentProvider.ProviderRegistered -= OnProviderRegistered;
            SubscribeToControllerAttachment(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment);
        }

        private void SubscribeToControllerAttachment(IReportsLocalControllerAttachment reportsLocalControllerAttachment)
        {
            reportsLocalControllerAttachment.AttachingFirstLocalController += OnAttachingFirstLocalController;
            reportsLocalControllerAttachment.DetachingLastLocalController += OnDetachingLastLocalController;
        }

        private void SetLocalOwnershipState(
            Address address,
            OwnershipState newState,
            params OwnershipState[] permittedCurrentStates)
        {
            // The first inhibitor that objects to this address and target state cancels the
            // request; when several object, HashSet order decides which one is named in the trace.
            var inhibitor =
                inhibitors.FirstOrDefault(
                    candidate => candidate.InhibitsAutomaticOwnership(address, newState));
            if (inhibitor != null)
            {
                // The ShouldTrace check skips building the address description when verbose
                // tracing is off.
                if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    traceSource.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "Inhibited from setting ownership state of {0} to {1} by {2}.",
                        DescribeAddress(address),
                        newState,
                        inhibitor);
                }

                return;
            }

            var ownershipContext = ownershipContextLookup.GetOwnershipContext(address);
            // Devices without an ownership context, or whose parameter is not a
            // LocalOwnershipStateDeviceParameter, are left alone without any trace.
            if (ownershipContext == null)
            {
                return;
            }

            var ownershipStateParameter = ownershipContext.LocalOwnershipStateParameter as
                LocalOwnershipStateDeviceParameter;
            if (ownershipStateParameter == null)
            {
                return;
            }

            // The current formatted state must be one of the permitted states; for example a
            // release only acts from CompetitorLockout, so any other current state is not
            // overwritten.
            if (!permittedCurrentStates.Contains(ownershipStateParameter.FormattedValue))
            {
                return;
            }

            traceSource.TraceEvent(
                TraceEventType.Information,
                0,
                "Automatically setting local ownership state of {0} to {1}.",
                DescribeAddress(address),
                newState);

            // RequestSet asks for the new state; its outcome is not checked here.
            ownershipStateParameter.RequestSet(newState);
        }

        private string DescribeAddress(Address address)
        {
            return address.ToDecoratedString(NetManager.Instance, DecoratedStringFlags.UseDisplayName);
        }

        private void TakeLocalOwnership(Address address)
        {
            // Ownership is taken only from NotTaken or LastRouter; from any other state, including
            // CompetitorLockout itself, the request is dropped.
            SetLocalOwnershipState(
                address,
                OwnershipState.CompetitorLockout,
                OwnershipState.NotTaken,
                OwnershipState.LastRouter);
        }

        private void ReleaseLocalOwnership(Address address)
        {
            // Release applies only when the state is CompetitorLockout, the state
            // TakeLocalOwnership requests.
            SetLocalOwnershipState(address, OwnershipState.NotTaken, OwnershipState.CompetitorLockout);
        }

        /// <summary>
        /// e.Id carries the device address the event refers to.
        /// </summary>
        private void OnAttachingFirstLocalController(object sender, IdEventArgs<Address> e)
        {
            this.TakeLocalOwnership(e.Id);
        }

        private void OnDetachingLastLocalController(object sender, IdEventArgs<Address> e)
        {
            this.ReleaseLocalOwnership(e.Id);
        }

        #endregion
    }
}
