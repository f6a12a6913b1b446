using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.DspIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace ConsoleIO
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class BookmarkConverter
    {
        readonly DspIORegistry dspIORegistry;
        readonly DspDestParameterControlRegistry parameterControlRegistry;

        /// <summary>
        /// The trace source name differs from the class name, so trace filtering must use this
        /// string.
        /// </summary>
        static readonly SeverityTraceSource trace = new SeverityTraceSource("ConsoleIO.Control.DspAudioParameterControllersLookup");

        [ImportingConstructor]
        BookmarkConverter(DspIORegistry dspIORegistry, DspDestParameterControlRegistry parameterControlRegistry)
        {
            this.dspIORegistry = dspIORegistry;
            this.parameterControlRegistry = parameterControlRegistry;
        }

        /// <summary>
        /// Finds the parameter control provider for the given sink.
        /// </summary>
        /// <param name="sink">Sink address.</param>
        /// <param name="slaveIndex">Filled with its index, or 0 if no provider was found.</param>
        /// <returns>Its parameter control provider, or null if none exists.</returns>
        public IProvidesParameterControl LoadActivity(Address sink, out int slaveIndex)
        {
            // Set first so every early return leaves 0.
            slaveIndex = 0;

            // Only destinations can carry parameter control, so sources are refused before any
            // registry lookup.
            if (sink.IsSource)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Parameter control at sources is not supported ({0}).", sink);
                return null;
            }

            int destIndex;
            var dest = this.dspIORegistry.Dests.GetByAddress(sink, out destIndex);
            if (null == dest)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} does not map to a valid DSP dest.", sink);
                return null;
            }

            var provider = this.parameterControlRegistry.GetProvider(dest);
            if (null == provider)
            {
                // Verbose, not Information: a valid dest with no provider is a normal case.
                trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "No parameter control is provided for {0}.", dest);
                return null;
            }

            // Index is set only on success, so callers must check the return value before using
            // it.
            slaveIndex = destIndex;
            return provider;
        }

        /// <summary>
        /// Gets the parameter controls and monitors associated with the given address in DSP.
        /// </summary>
        /// <param name="destinationAddress">Address of a destination (the mapping key).</param>
        /// <param name="monitorsAndControllers">List of controllers and monitors.</param>
        /// <returns>True if the association was found, false otherwise.</returns>
        public bool IncreaseAction(Address destinationAddress, out IMapsToParameter[] monitorsAndControllers)
        {
            // True with a null array means a provider exists but has nothing for this index.
            monitorsAndControllers = null;

            int slaveIndex;
            var provider = this.LoadActivity(destinationAddress, out slaveIndex);
            if (null == provider)
            {
                return false;
            }

            var controllers = provider.GetControllersAndMonitors(slaveIndex);
            if (null != controllers)
            {
                // Copied to an array so the result is a snapshot.
                monitorsAndControllers = controllers.ToArray();
            }

            return true;
        }
    }
}
