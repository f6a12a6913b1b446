/*
 * Moves an address's local ownership parameter between Unavailable and Local as local controllers
 * come and go. When the first local controller attaches, the parameter goes to Unavailable; when
 * the last one detaches, it goes back to Local. The component subscribes to the attachment
 * reporter at construction if one is already registered, and otherwise waits once for the provider
 * registration event. Every change goes through SetLocalOwnershipState. There any inhibiter can
 * veto it, the ownership context is looked up, and the new state is requested only when the
 * current value is one of the accepted source states.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.ProjectLib;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    [System.ComponentModel.Composition.Export(typeof(IServerBootstrapComponent))]
    internal sealed class AutomaticLocalOwnership : ServerBootstrapComponent
    {
        private readonly ILooksUpOwnershipContext ownershipContextLookup;
        /// <summary>
        /// Duplicate inhibiter instances are dropped by the set, and because set enumeration order
        /// is not defined, the inhibiter named in the trace is arbitrary when several would veto.
        /// </summary>
        private readonly HashSet<IInhibitsAutomaticLocalOwnership> inhibiters;

        [ImportingConstructor]
        private AutomaticLocalOwnership(
            [ImportMany] IEnumerable<IInhibitsAutomaticLocalOwnership> ownershipInhibiters,
            ILooksUpOwnershipContext ownershipContextLookupService)
        {
            inhibiters = new HashSet<IInhibitsAutomaticLocalOwnership>(ownershipInhibiters);
            ownershipContextLookup = ownershipContextLookupService;

            // With no provider registered yet, subscribing is deferred until ProviderRegistered
            // fires.
            if (ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment == null)
            {
                ReportsLocalControllerAttachmentProvider.ProviderRegistered += OnProviderRegistered;
            }
            else
            {
                Subscribe(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment);
            }
        }

        private void OnProviderRegistered(object sender, EventArgs e)
        {
            PriroraAssert.Assert(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment != null);
            // Unhooking before subscribing makes this handler run once, so a later registration
            // cannot attach the attachment events a second time.
            ReportsLocalControllerAttachmentProvider.ProviderRegistered -= OnProviderRegistered;
            Subscribe(ReportsLocalControllerAttachmentProvider.ReportsLocalControllerAttachment);
        }

        private void Subscribe(IReportsLocalControllerAttachment attachment)
        {
            attachment.AttachingFirstLocalController += OnAttachingFirstLocalController;
            attachment.DetachingLastLocalController += OnDetachingLastLocalController;
        }

        /// <summary>
        /// Returns without change when an inhibiter vetoes, when the address has no ownership
        /// context or ownership parameter, or when the current value is not in fromStates;
        /// otherwise it only requests the new value through RequestSet.
        /// </summary>
        private void SetLocalOwnershipState(Address address, OwnershipState newState, params OwnershipState[] fromStates)
        {
            var inhibiter = inhibiters.FirstOrDefault(current => current.InhibitsAutomaticOwnership(address, newState));
            if (inhibiter != null)
            {
                // Checking the switch first avoids formatting the address when verbose tracing is
                // off.
                if (TraceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Inhibited from setting ownership state of {0} to {1} by {2}.", Describe(address), newState, inhibiter);
                }
                return;
            }
            var ownershipConext = ownershipContextLookup.GetOwnershipContext(address);
            if (ownershipConext == null)
            {
                return;
            }
            var localOwnVal = ownershipConext.LocalOwnershipStateParameter;
            if (localOwnVal == null)
            {
                return;
            }
            // Only listed source states are overwritten. For example, on detach the only source is
            // Unavailable, so an address currently Remote keeps Remote.
            if (fromStates.Contains(localOwnVal.FormattedValue) == false)
            {
                return;
            }
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Automatically setting local ownership state of {0} to {1}.", Describe(address), newState);
            localOwnVal.RequestSet(newState);
        }

        private string Describe(Address address)
        {
            return address.ToDecoratedString(DecoratedStringFlags.StripTlv);
        }

        private void HandleFirstLocalControllerAttaching(Address address)
        {
            // The null-conditional chain yields null when there is no Project instance or no
            // server, and the following line then treats the override as off.
            var withOwnershipOverride = Singleton<Project>.Instance?.Server?.HasLoadArgument("WithOwnershipOverride");
            var withOwnershipOverrideOwnershipStates = withOwnershipOverride.HasValue && withOwnershipOverride.GetValueOrDefault();
            var standardStates = new List<OwnershipState>
            {
                OwnershipState.Local,
                OwnershipState.Remote
            };
            // With the WithOwnershipOverride load argument, an address in Owned is also forced to
            // Unavailable; without it, Owned is left alone and only Local or Remote are replaced.
            if (withOwnershipOverrideOwnershipStates)
            {
                standardStates.Add(OwnershipState.Owned);
            }
            SetLocalOwnershipState(address, OwnershipState.Unavailable, standardStates.ToArray());
        }

        private void HandleLastLocalControllerDetaching(Address address)
        {
            // Only an address still in Unavailable is restored to Local, so a state changed by
            // someone else in the meantime is kept.
            SetLocalOwnershipState(address, OwnershipState.Local, OwnershipState.Unavailable);
        }

        private void OnAttachingFirstLocalController(object sender, IdEventArgs<Address> e)
        {
            HandleFirstLocalControllerAttaching(e.Id);
        }

        private void OnDetachingLastLocalController(object sender, IdEventArgs<Address> e)
        {
            HandleLastLocalControllerDetaching(e.Id);
        }

        /// <summary>
        /// The source level is Information, so the verbose traces above appear only when the switch
        /// is configured lower.
        /// </summary>
        private static readonly TraceSource TraceSource = new SeverityTraceSource(
            "TempestDante.IODevice.Ownership.AutomaticLocalOwnership",
            SourceLevels.Information);
    }
}
