/*
 * Automatically takes local ownership of a device when the first local controller attaches to it,
 * and releases it when the last one detaches. The shared MEF bootstrap part subscribes to the
 * controller-attachment reporter, either at once or as soon as the reporter is registered. Both
 * directions go through TrySetOwnershipState. It lets any imported inhibitor veto the change,
 * looks up the device's ownership context and state parameter, and requests the target state only
 * if the current state is in the caller's allowed list. Taking targets LocalViaActAsProxy, and
 * releasing returns only that state to None.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.ProjectLib;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.Ownership;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;


namespace PRIRORA.TempestDante.IODevice
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class AutomaticLocalOwnershipComponent : ServerBootstrapComponent
    {
        #region Constructors

        /// <summary>
        /// MEF supplies every exported inhibitor and the context lookup. Copying the inhibitors
        /// into a set drops duplicate instances.
        /// </summary>
        [ImportingConstructor]
        private AutomaticLocalOwnershipComponent(
            [ImportMany] IEnumerable<IInhibitsAutomaticLocalOwnership> inhibitors,
            ILooksUpOwnershipContext ownershipContextLookup)
        {
            this.inhibitors = new HashSet<IInhibitsAutomaticLocalOwnership>(inhibitors);
            this.ownershipContextLookup = ownershipContextLookup;

            // The attachment reporter may be registered after this component is created. In that
            // case, subscription waits for the ProviderRegistered event.
            if (ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment == null)
            {
                ReportsLocalControllerAttachmentProvider.ProviderRegistered += OnProviderRegistered;
            }
            else
            {
                SubscribeToControllerAttachment(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment);
            }

            return;
        }

        #endregion

        #region Static Read-only Fields

        /// <summary>
        /// At the Information level, the Verbose events below are filtered out unless the switch is
        /// set to Verbose.
        /// </summary>
        private static readonly TraceSource Trace = new PRIRORA.Severity.SeverityTraceSource(
            "TempestDante.IODevice.Ownership.AutomaticLocalOwnership", SourceLevels.Information);

        private readonly ILooksUpOwnershipContext ownershipContextLookup;
        private readonly HashSet<IInhibitsAutomaticLocalOwnership> inhibitors;

        #endregion

        #region Event Handling

        private void OnProviderRegistered(object sender, EventArgs e)
        {
            PriroraAssert.Assert(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment != null);
            // Unsubscribing before subscribing means the attach and detach handlers are added only
            // once, even if ProviderRegistered is raised again.
            ReportsLocalControllerAttachmentProvider.ProviderRegistered -= OnProviderRegistered;

            SubscribeToControllerAttachment(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment);

            return;
        }

        private void SubscribeToControllerAttachment(IReportsLocalControllerAttachment attachmentReporter)
        {
            attachmentReporter.AttachingFirstLocalController += OnAttachingFirstLocalController;
            attachmentReporter.DetachingLastLocalController += OnDetachingLastLocalController;
            return;
        }

        /// <summary>
        /// Checks run in this order: inhibitors, then the context and parameter lookups, then the
        /// current state. The first failing check returns without a request, and only an inhibitor
        /// veto is traced.
        /// </summary>
        private void TrySetOwnershipState(Address address, OwnershipState targetState, params OwnershipState[] allowedCurrentStates)
        {
            // The first inhibitor that claims the change stops it. The set's enumeration order
            // decides which inhibitor is the one reported.
            IInhibitsAutomaticLocalOwnership inhibitor =
                inhibitors.FirstOrDefault(candidate => candidate.InhibitsAutomaticOwnership(address, targetState));
            if (inhibitor != null)
            {
                // This guard means the address is formatted only when the verbose event will
                // actually be written.
                if (Trace.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0,
                        "Inhibited from setting ownership state of {0} to {1} by {2}.",
                        FormatAddress(address), targetState, inhibitor);
                }

                return;
            }

            IOwnershipContext ownershipContext = ownershipContextLookup.GetOwnershipContext(address);
            if (ownershipContext == null)
            {
                return;
            }

            var ownershipStateParameter = ownershipContext.LocalOwnershipStateParameter;
            if (ownershipStateParameter == null)
            {
                return;
            }

            // The current value must be one of the allowed states. For example, release allows
            // only LocalViaActAsProxy, so a parameter that reads Local or Remote is left as it is.
            if (!allowedCurrentStates.Contains(ownershipStateParameter.FormattedValue))
            {
                return;
            }

            Trace.TraceEvent(TraceEventType.Verbose, 0,
                "Automatically setting local ownership state of {0} to {1}.", FormatAddress(address),
                targetState);

            ownershipStateParameter.RequestSet(targetState);
        }

        private string FormatAddress(Address address)
        {
          return address.ToDecoratedString(DecoratedStringFlags.SkipEmptyHostName);
        }

        private void TakeLocalOwnership(Address address)
        {
            // This is false when there is no project, no server, or no WithOwnershipOverride load
            // argument.
            bool withOwnershipOverride = Singleton<Project>.Instance?.Server?.HasLoadArgument("WithOwnershipOverride") ?? default;
            
            // Without the override, a device that is owned remotely is not taken. With the
            // override, Remote is also moved to LocalViaActAsProxy.
            var allowedStates = new List<OwnershipState>() { OwnershipState.None, OwnershipState.Local};

            if (withOwnershipOverride)
            {
             allowedStates.Add(OwnershipState.Remote);
            }

            TrySetOwnershipState(address, OwnershipState.LocalViaActAsProxy, allowedStates.ToArray());
        }

        /// <summary>
        /// Only the LocalViaActAsProxy state is released, so plain Local ownership survives the
        /// last controller detaching.
        /// </summary>
        private void ReleaseLocalOwnership(Address address)
        {
            TrySetOwnershipState(address, OwnershipState.None, OwnershipState.LocalViaActAsProxy);
        }

        private void OnAttachingFirstLocalController(object sender, IdEventArgs<Address> e)
        {
            TakeLocalOwnership(e.Id);
        }

        private void OnDetachingLastLocalController(object sender, IdEventArgs<Address> e)
        {
            ReleaseLocalOwnership(e.Id);
        }

        #endregion
    }
}
