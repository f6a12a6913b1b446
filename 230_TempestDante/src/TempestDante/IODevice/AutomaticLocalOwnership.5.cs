/*
 * Keeps Dante I/O device ownership in step with local controller attachment. When the first local
 * controller attaches, it asks for the device's local ownership state to become Local if it is now
 * Remote or Unknown. When the last one detaches, it asks for Remote if the state is now Local.
 * Each request is checked against the imported inhibitors, then routed through the device's
 * ownership context to its local ownership state parameter. If no attachment service is imported,
 * the constructor returns before subscribing, so the component does nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib.Composition;
using DanteOwnershipState = PRIRORA.TempestDante.JalveVik.Ownership.OwnershipState;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Automatically lazily sets the ownership of Dante I/O devices based on the state of the local
    /// controller.
    ///
    ///  * On local controller attach: takes ownership;
    ///  * On local controller detach: relinquishes ownership.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IServerBootstrapComponent))]
    internal sealed class AutomaticLocalOwnership : IServerBootstrapComponent
    {
        /// <summary>
        /// Verbose inhibition messages are emitted only if this source's switch is raised above the
        /// default Information level.
        /// </summary>
        private static readonly TraceSource traceSource =
            new SeverityTraceSource("TempestDante.IODevice.Ownership." +
                                    typeof (AutomaticLocalOwnership).Name,
                                    SourceLevels.Information);

        /// <summary>
        /// Constructs an instance.
        /// </summary>
        /// <param name="manager">
        /// The local controller Net Manager.
        /// </param>
        /// <param name="attachment">
        /// The local attachment service. Can be <c>null</c>, in which case construction is short-circuited.
        /// </param>
        /// <param name="ownershipInhibitors">
        /// The imported components that may inhibit automatic local ownership.
        /// </param>
        /// <param name="contextLookup">
        /// The component that looks up the ownership context for server devices.
        /// </param>
        [ImportingConstructor]
        private AutomaticLocalOwnership(NetManager manager,
                                            [Import(AllowDefault = true)] IReportsLocalControllerAttachment attachment,
                                            [ImportMany] IEnumerable<IInhibitsAutomaticLocalOwnership> ownershipInhibitors,
                                            ILooksUpOwnershipContext contextLookup)
        {

            // With no attachment service no handlers are attached, so the fields left unset here
            // are never read.
            if (attachment == null) {
                return;
            }

            // Copies the imported inhibitors into a set, so a duplicate component is only asked
            // once.
            inhibitors = new HashSet<IInhibitsAutomaticLocalOwnership>(ownershipInhibitors);
            netManager = manager;
            ownershipContextLookup = contextLookup;

            // Subscribing comes after all fields are assigned, so a handler never sees a
            // half-built instance.
            attachment.AttachingFirstLocalController += OnAttachingFirstLocalController;
            attachment.DetachingLastLocalController += OnDetachingLastLocalController;
        }

        private readonly NetManager netManager;
        private readonly HashSet<IInhibitsAutomaticLocalOwnership> inhibitors;
        private readonly ILooksUpOwnershipContext ownershipContextLookup;

        /// <summary>
        /// fromStates lists the current values the change may start from; any other current value
        /// leaves the parameter alone, so a device already in the target state gets no redundant
        /// request.
        /// </summary>
        private void SetLocalOwnershipState(Address address, 
                                                  DanteOwnershipState state,
                                                  params DanteOwnershipState[] fromStates)
        {
            // Takes the first inhibitor that objects to this address and target state; set order
            // is unspecified, so when several object, which one is logged can vary.
            IInhibitsAutomaticLocalOwnership inhibitor = inhibitors.FirstOrDefault<IInhibitsAutomaticLocalOwnership>(
                candidate => 
                    candidate.InhibitsAutomaticOwnership(address, state)
                );

            if (inhibitor != null) {
                // Guarding on the switch skips building the decorated address string when verbose
                // tracing is off.
                if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose)) {
                    traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                      "Inhibited from setting ownership state of {0} to {1} by {2}.",
                                      Describe(address), state, inhibitor);
                }

                return;
            }

            IOwnershipContext context = ownershipContextLookup.GetOwnershipContext(address);
            // A device with no ownership context, or a context with no local ownership parameter,
            // is skipped silently.
            if (context == null) {
                return;
            }

            var localParameter = context.LocalOwnershipStateParameter;

            if (localParameter == null) {
                return;
            }

            // For example, RelinquishOwnership passes only Local, so a parameter now reading
            // Remote or Unknown is not touched.
            if (! fromStates.Contains(localParameter.FormattedValue)) {
                return;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0,
                            "Automatically setting local ownership state of {0} to {1}.",
                            Describe(address), state);
            localParameter.RequestSet(state);
        }

        private string Describe(Address address)
        {
            return address.ToDecoratedString(netManager, DecoratedStringFlags.Serial);
        }

        private void TakeOwnership(Address address)
        {
            // Unknown is included so a device whose ownership was never determined is also
            // claimed.
            SetLocalOwnershipState(address, DanteOwnershipState.Local, DanteOwnershipState.Remote,
                DanteOwnershipState.Unknown);
        }

        private void RelinquishOwnership(Address address)
        {
            SetLocalOwnershipState(address, DanteOwnershipState.Remote, DanteOwnershipState.Local);
        }

        private void OnAttachingFirstLocalController(object sender, IdEventArgs<Address> args)
        {
            // The event's Id is the address whose ownership is set.
            TakeOwnership(args.Id);
        }

        private void OnDetachingLastLocalController(object sender, IdEventArgs<Address> args)
        {
            RelinquishOwnership(args.Id);
        }
    }
}
