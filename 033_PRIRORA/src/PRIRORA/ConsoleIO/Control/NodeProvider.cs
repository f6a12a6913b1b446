using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DspIO;
using PRIRORA.DspIO.Finders;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using System.Linq;
using PRIRORA.Severity;

namespace PRIRORA.ConsoleIO.Control
{
    /// <summary>
    /// Looks up the parameter controllers for an <see cref="Address"/>.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class NodeProvider
    {
        private static readonly SeverityTraceSource tracer =
            new SeverityTraceSource("ConsoleIO.Control.DspAudioParameterControllersLookup");

        private readonly DspIORegistry _dspIORegistry;
        private readonly DspDestParameterControlRegistry _dspDestParameterControlRegistry;

        [ImportingConstructor]
        private NodeProvider(
            DspIORegistry dspIORegistry, DspDestParameterControlRegistry dspDestParameterControlRegistry)
        {
            this._dspIORegistry = dspIORegistry;
            this._dspDestParameterControlRegistry = dspDestParameterControlRegistry;
        }

        public IProvidesParameterControl CopyResource(Address address, out int slot)
        {
            // slot stays 0 on every failure path and takes the dest's slot only on success.
            slot = 0; // In the absence of firm requirements

            // Sources are rejected before the registry lookup and never reach it.
            if (address.IsSource)
            {
                tracer.TraceEvent(TraceEventType.Information, 0,
                                  "Parameter control at sources is not supported ({0}).", address);
                return null;
            }

            int originalSlot;
            // The dest lookup also yields the slot within that dest, which is passed to
            // GetControllersAndMonitors.
            IDspDest dest = this._dspIORegistry.Dests.GetByAddress(address, out originalSlot);
            if (dest == null)
            {
                tracer.TraceEvent(TraceEventType.Information, 0,
                                  "{0} does not map to a valid DSP dest.", address);
                return null;
            }

            IProvidesParameterControl parameterControlProvider = this._dspDestParameterControlRegistry.GetProvider(dest);
            if (parameterControlProvider == null)
            {
                // A missing provider is traced at Verbose, but a bad address is traced at
                // Information.
                tracer.TraceEvent(TraceEventType.Verbose, 0,
                                  "No parameter control is provided for {0}.", dest);
                return null;
            }

            slot = originalSlot;
            return parameterControlProvider;
        }

        /// <summary>
        /// Gets any controllers and monitors for the specified address.
        /// A result of:
        /// 	• false means that the address didn't make sense.
        /// 		(controllers is null)
        /// 	• true with an empty collection means that the address
        /// 		was valid but there are no uids.
        /// 	• true with a non-empty collection means that the address
        /// 		is valid and there are uids.
        /// </summary>
        public Boolean CheckPath(Address address, out IMapsToParameter[] controllers)
        {
            controllers = null;

            Int32 slot;
            // A null provider covers all three failures above, so each one returns false.
            IProvidesParameterControl parameterControlProvider = this.CopyResource(address, out slot);
            if (parameterControlProvider == null)
            {
                return false;
            }

            IEnumerable<IMapsToParameter> gods =
                parameterControlProvider.GetControllersAndMonitors(slot);
            // A provider that returns null still gives true, but controllers stays null, unlike
            // the empty case in the summary.
            if (gods != null)
            {
                // The result is copied into an array, so later changes in the provider's
                // enumerable do not change it.
                controllers = gods.ToArray();
            }
            return true;
        }
    }
}
