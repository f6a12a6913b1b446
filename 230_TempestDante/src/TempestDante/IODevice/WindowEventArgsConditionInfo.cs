/*
 * Sets the local ownership state of a device address automatically: it takes ownership when the
 * first local controller attaches and releases it when the last one detaches. The attach and
 * detach events come from an optional IReportsLocalControllerAttachment. Without one, the
 * constructor returns early and subscribes nothing. Each change passes through a chain: inhibitor
 * check, ownership context lookup, parameter presence, allowed current state, and then RequestSet
 * on the parameter.
 */
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;
using System.Diagnostics;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    sealed class WindowEventArgsConditionInfo : IServerBootstrapComponent
    {


        readonly NetManager netManager;


        readonly ILooksUpOwnershipContext ownershipContextLookup;


        /// <summary>
        /// Any inhibitor that returns true for the address and target state blocks the change; the
        /// first match found is the one logged.
        /// </summary>
        readonly HashSet<IInhibitsAutomaticLocalOwnership> inhibitors;
        
        
        
        static readonly TraceSource trace = new SeverityTraceSource("TempestDante.IODevice.Ownership.AutomaticLocalOwnership", SourceLevels.Information);




        [ImportingConstructor]
        WindowEventArgsConditionInfo(NetManager manager,
            [Import(AllowDefault = true)] IReportsLocalControllerAttachment controllerAttachment, [ImportMany] IEnumerable<IInhibitsAutomaticLocalOwnership> ownershipInhibitors,
            ILooksUpOwnershipContext contextLookup)
        {
            // With no attachment reporter no handlers are subscribed, so the fields left unset
            // here are never read.
            if (controllerAttachment == null) return;

            inhibitors = new HashSet<IInhibitsAutomaticLocalOwnership> (ownershipInhibitors);
            
            netManager = manager;
            ownershipContextLookup = contextLookup;
            
            controllerAttachment.AttachingFirstLocalController += OnAttachingFirstLocalController;
            controllerAttachment.DetachingLastLocalController += OnDetachingLastLocalController;
        }

        void SetLocalOwnershipState(Address address, OwnershipState newState, params OwnershipState[] fromStates)
        {

            // Inhibitors are consulted before the ownership context is looked up, so a blocked
            // change never touches the parameter.
            var inhibitor = inhibitors.FirstOrDefault(candidate => candidate.InhibitsAutomaticOwnership(address, newState));
            if (inhibitor != null)
            {
                // The level is checked first, so Describe and the message formatting run only when
                // verbose tracing is enabled.
                if (trace.Switch.ShouldTrace(TraceEventType.Verbose))
                    trace.TraceEvent(TraceEventType.Verbose, 0, "Inhibited from setting ownership state of {0} to {1} by {2}.",
                        Describe(address), newState, inhibitor);
                return;
            }
            

            var context = ownershipContextLookup.GetOwnershipContext(address);

            // A missing context or parameter ends the attempt silently.
            if (context == null) return;

            var parameter = context.LocalOwnershipStateParameter;

            if (parameter == null) return;

            // Only the listed current states may change; for example, taking ownership moves None
            // or Remote to AutomaticLocal, while releasing moves only AutomaticLocal to None.
            if (!fromStates.Contains(parameter.FormattedValue)) return;

            trace.TraceEvent(TraceEventType.Information, 0, "Automatically setting local ownership state of {0} to {1}.", Describe(address), newState);

           
            parameter.RequestSet(newState);
        }

        string Describe(Address address) { return address.ToDecoratedString(netManager); }

        /// <summary>
        /// Runs only from None or Remote, so an address already in AutomaticLocal or any other
        /// state is left alone.
        /// </summary>
        void TakeAutomaticLocalOwnership(Address address) { SetLocalOwnershipState(address, OwnershipState.AutomaticLocal, OwnershipState.None, OwnershipState.Remote); }

        /// <summary>
        /// Resets only ownership taken automatically; any other state stays as it is.
        /// </summary>
        void ReleaseAutomaticLocalOwnership(Address address) { SetLocalOwnershipState(address, OwnershipState.None, OwnershipState.AutomaticLocal); }

        void OnAttachingFirstLocalController(object sender, IdEventArgs<Address> e)
        {
            TakeAutomaticLocalOwnership(e.Id);
        }

        void OnDetachingLastLocalController(object sender, IdEventArgs<Address> e)
        {
            ReleaseAutomaticLocalOwnership(e.Id);
        }
    }
}
