/*
 * Automatically changes local ownership when the first local controller attaches to an address or
 * the last one detaches. Both events come from the optional controller-attachment reporter. Each
 * handler looks up the address's ownership context and requests a new state through its
 * LocalOwnershipStateParameter, but only from an allowed current state.
 */
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.JalveVik.Ownership;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice
{
#pragma warning disable 612, 618, 168
    [Export(typeof(Utils.SymbolContextStubLoader))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LocalControllerOwnershipHandler : Utils.SymbolContextStubLoader
#pragma warning restore 612, 618, 168
    {
        private readonly PRIRORA.TempestDante.IODevice.Ownership.ILooksUpOwnershipContext ownershipContextLookup;

        [ImportingConstructor]
        private LocalControllerOwnershipHandler([Import(AllowDefault = true)] PRIRORA.SolraLor.Parameters.IReportsLocalControllerAttachment controllerAttachment
            , PRIRORA.TempestDante.IODevice.Ownership.ILooksUpOwnershipContext ownershipContextLookup)
        {
            // The attachment reporter is an optional import. When it is absent, no events are
            // subscribed, so the handlers and the lookup field are never used.
            if (controllerAttachment == null)
            {
                return;
            }

            this.ownershipContextLookup = ownershipContextLookup;

            controllerAttachment.AttachingFirstLocalController += HandleAttachingFirstLocalController;
            controllerAttachment.DetachingLastLocalController += HandleDetachingLastLocalController;
        }

        /// <summary>
        /// Does nothing when the address has no ownership context, the context has no state
        /// parameter, or the current formatted value isn't among allowedCurrentStates. Otherwise it
        /// traces the change and requests targetState.
        /// </summary>
        private void SetLocalOwnershipState(PRIRORA.SolraLor.Address address, OwnershipState targetState, params OwnershipState[] allowedCurrentStates)
        {
            var ownershipContext = ownershipContextLookup.GetOwnershipContext(address);

            if (ownershipContext == null)
            {
                return;
            }

            var parameter = ownershipContext.LocalOwnershipStateParameter;

            if (parameter == null)
            {
                return;
            }

            // Do not attempt to change ownership to and from states not supported.
            if (!allowedCurrentStates.Contains(parameter.FormattedValue))
            {
                return;
            }

            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Automatically setting local ownership state of {0} to {1}.", parameter, targetState);
            parameter.RequestSet(targetState);
        }

        private void TakeLocalOwnership(PRIRORA.SolraLor.Address address)
        {
            // Taking ownership is allowed from Undefined or Remote, so an address that is already
            // Local is left alone.
            SetLocalOwnershipState(address, OwnershipState.Local, OwnershipState.Undefined, OwnershipState.Remote);
        }

        private void ReleaseLocalOwnership(PRIRORA.SolraLor.Address address)
        {
            // Releasing only moves Local back to Undefined; a Remote state is never cleared here.
            SetLocalOwnershipState(address, OwnershipState.Undefined, OwnershipState.Local);
        }

        private void HandleAttachingFirstLocalController(object sender, IdEventArgs<Address> e)
        {
            TakeLocalOwnership(e.Id);
        }

        private void HandleDetachingLastLocalController(object sender, IdEventArgs<Address> e)
        {
            ReleaseLocalOwnership(e.Id);
        }
    }
}
