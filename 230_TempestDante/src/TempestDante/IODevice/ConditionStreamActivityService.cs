/*
 * Claims local-host ownership of a device when its first local controller attaches, and returns it
 * to unowned when its last local controller detaches. Both handlers go through one routine that
 * checks, in order, the inhibitors, the device's ownership context, its local ownership-state
 * parameter and that parameter's current value, and only then requests the new state. If no
 * controller-attachment source is imported, the constructor returns early, leaves its instance
 * fields unset and subscribes to nothing, so the part then stays idle.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UtilsLib.Composition;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Sets the local ownership state of a device to the local host when the first local controller attaches to it,
    /// and releases that ownership when the last local controller detaches, unless inhibited from doing so.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ConditionStreamActivityService : IServerBootstrapComponent
    {
        private readonly NetManager netManager;
        private readonly ILooksUpOwnershipContext ownershipContextLookup;
        /// <summary>
        /// Duplicates collapse in the set; any single inhibitor answering true for an address and
        /// target state blocks the change.
        /// </summary>
        private readonly HashSet<IInhibitsAutomaticLocalOwnership> inhibitors;

        [ImportingConstructor]
        private ConditionStreamActivityService(NetManager manager, [Import(AllowDefault = true)] IReportsLocalControllerAttachment controllerAttachment, [ImportMany] IEnumerable<IInhibitsAutomaticLocalOwnership> ownershipInhibitors, ILooksUpOwnershipContext contextLookup)
        {
            // The attachment source is optional (AllowDefault); without it there are no events to
            // react to, so nothing else is stored.
            if (controllerAttachment == null)
            {
                return;
            }

            inhibitors = new HashSet<IInhibitsAutomaticLocalOwnership>(ownershipInhibitors);
            netManager = manager;
            ownershipContextLookup = contextLookup;
            controllerAttachment.AttachingFirstLocalController += OnAttachingFirstLocalController;
            controllerAttachment.DetachingLastLocalController += OnDetachingLastLocalController;
        }

        /// <summary>
        /// Information is the default level, so the inhibition message, logged at Verbose, appears
        /// only if the switch level is raised.
        /// </summary>
        private static readonly TraceSource trace = new SeverityTraceSource("TempestDante.IODevice.Ownership.AutomaticLocalOwnership", SourceLevels.Information);

        /// <summary>
        /// The change goes ahead only when the parameter's current formatted value is one of
        /// currentStates: claiming over Remote requests LocalHost, while a device already at
        /// LocalHost is left alone. A missing context or parameter makes the call return without a
        /// request or a trace.
        /// </summary>
        private void TrySetLocalOwnershipState(Address address, OwnershipState state, params OwnershipState[] currentStates)
        {
            // Inhibitors are asked before the context lookup, and the first one that answers true
            // is named in the trace.
            IInhibitsAutomaticLocalOwnership inhibitsAutomaticLocalOwnership = inhibitors.FirstOrDefault(inhibitor => inhibitor.InhibitsAutomaticOwnership(address, state));
            if (inhibitsAutomaticLocalOwnership != null)
            {
                // Checking the switch first avoids building the Describe(address) string when
                // Verbose output is off.
                if (trace.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0, "Inhibited from setting ownership state of {0} to {1} by {2}.", Describe(address), state, inhibitsAutomaticLocalOwnership);
                }

                return;
            }

            IOwnershipContext ownershipContext = ownershipContextLookup.GetOwnershipContext(address);
            if (ownershipContext == null)
            {
                return;
            }

            LocalOwnershipStateDeviceParameter localOwnershipStateParameter = ownershipContext.LocalOwnershipStateParameter;
            if (localOwnershipStateParameter == null)
            {
                return;
            }

            // Keeps states this routine was not given; on release, a Remote or Unowned state stays
            // as it is.
            if (!currentStates.Contains(localOwnershipStateParameter.FormattedValue))
            {
                return;
            }

            trace.TraceEvent(TraceEventType.Information, 0, "Automatically setting local ownership state of {0} to {1}.", Describe(address), state);
            // The request is made without waiting for or checking its outcome.
            localOwnershipStateParameter.RequestSet(state);
        }

        private string Describe(Address address)
        {
            // The decorated form, including the local clock index, is used only in trace messages.
            return address.ToDecoratedString(netManager, DecoratedStringFlags.DescribeLocalClockIndex);
        }

        private void ClaimLocalOwnership(Address address)
        {
            // Only Unowned and Remote are claimed over.
            TrySetLocalOwnershipState(address, OwnershipState.LocalHost, new OwnershipState[]
            {
                OwnershipState.Unowned,
                OwnershipState.Remote
            });
        }

        private void ReleaseLocalOwnership(Address address)
        {
            // Only a LocalHost state is released.
            TrySetLocalOwnershipState(address, OwnershipState.Unowned, new OwnershipState[] { OwnershipState.LocalHost });
        }

        private void OnAttachingFirstLocalController(object sender, IdEventArgs<Address> e)
        {
            // If automatic local ownership isn't inhibited and the device is unowned or remotely
            // owned, set local host ownership.
            ClaimLocalOwnership(e.Id);
        }

        private void OnDetachingLastLocalController(object sender, IdEventArgs<Address> e)
        {
            // If local host ownership is in place, override it with an unowned local
            // ownership state.
            ReleaseLocalOwnership(e.Id);
        }
    }
}
