/*
 * Decides whether a proposed route's source and destination domains carry the same signals,
 * returning a Result code and passing the shared Signals out through a parameter. The domains
 * manager is taken from NetManager when the checker is built. Each check looks up both domains and
 * requires both to implement ICarriesSignals with equal carried signals. For audio it also asks
 * NetManager for the common sample rates and rejects a Mixed result unless a global option allows
 * it. Dispose sets a flag that makes later checks throw, and clears the held references.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Checks <see cref="Signals"/> compatibility for routing operations.
    /// </summary>
    /// <seealso cref="Signals"/>
    /// <seealso cref="ICarriesSignals"/>
    internal sealed class ControlOptionsOutlineAttribute : DisposableObject
    {
        private Router router;
        private DomainsManager domainsManager;

        public ControlOptionsOutlineAttribute(Router router)
        {
            this.router = router;
            domainsManager = NetManager.Instance.Domains;
        }

        /// <summary>
        /// Set by Dispose and read at the start of each check; volatile, so a check on another
        /// thread sees the latest write.
        /// </summary>
        private volatile bool disposed;

        /// <summary>
        /// Shared by all instances; at the Warning level the rejection messages are emitted but the
        /// Verbose entry trace is not.
        /// </summary>
        private static readonly TraceSource Trace = new SeverityTraceSource("RoutingEngine.SignalCompatibilityChecker", SourceLevels.Warning);

        /// <summary>
        /// Checks the signals compatibility between the source & dest of <paramref name="route"/>,
        /// and returns the result by <paramref name="compatibleSignals"/>.
        /// </summary>
        public Result TestProjectAndReplacePage(DomainEditorOutlineAttribute route, out Signals compatibleSignals)
        {
            // Checked before any lookup, so a disposed checker never reaches the cleared
            // domainsManager.
            if (disposed)
            {
                throw new ObjectDisposedException("SignalCompatibilityChecker");
            }

            // Deferred, so the decorated route string, which looks up both domains, is built only
            // when a message is actually traced.
            Func<string> descriptor = () => route.ToDecoratedString();

            if (Trace.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("CheckSignalCompatibility({0}).", 
                    descriptor()));
            }

            // Zero stays the out value for the three earlier failures; once the signals match it
            // is set, even if the sample-rate check then fails.
            compatibleSignals = 0;
            // The source is checked first, so a route where neither side carries signals reports
            // InsufficientSourceResources.
            var sourceDomain = domainsManager.GetDomain(route.Source.Address);
            var sourceCarrier = sourceDomain as ICarriesSignals;
            if (sourceCarrier == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, 
                    "CheckSignalCompatibility({0}): source does not carry signals.", 
                    descriptor());
                return Result.InsufficientSourceResources;
            }

            var destDomain = domainsManager.GetDomain(route.Dest.Address);
            var destCarrier = destDomain as ICarriesSignals;
            if (destCarrier == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, 
                    "CheckSignalCompatibility({0}): dest does not carry signals.", 
                    descriptor());
                return Result.InsufficientDestinationResources;
            }

            var sourceSignals = sourceCarrier.CarriedSignals;
            var destSignals = destCarrier.CarriedSignals;

            // Any difference between the two values rejects the route, before any sample-rate
            // work.
            if (sourceSignals != destSignals)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, 
                    "CheckSignalCompatibility({0}): domains are incompatible ({1}->{2}).", descriptor(), sourceSignals, destSignals);
                return Result.IncompatibleSignals;
            }

            compatibleSignals = sourceSignals;
            // Only audio routes get the sample-rate check; every other matching signal kind
            // returns Ok straight away.
            if (compatibleSignals == Signals.Audio)
            {
                SampleRate[] commonSampleRates;
                // Both domains are passed together, and only a Mixed result counts as a mismatch;
                // commonSampleRates is used only for the warning text.
                if (NetManager.Instance.GetCommonAudioSampleRate(new[] { sourceDomain, destDomain }, out commonSampleRates) == SampleRate.Mixed)
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0,
                        "CheckSignalCompatibility({0}): domains have incompatible audio sample rates {1}",
                        descriptor(),
                        FormatSampleRates(commonSampleRates));
                    // When the option allows mismatches, the warning is still logged and the route
                    // falls through to Ok.
                    if (!global::Options.Options.AllowsRoutesWithMismatchedAudioSampleRates)
                    {
                        return Result.MismatchedSampleRates;
                    }
                }
            }

            return Result.Ok;
        }

        /// <summary>
        /// Wraps each rate in brackets, so two rates give text like "[x][y]".
        /// </summary>
        private string FormatSampleRates(IEnumerable<SampleRate> sampleRates)
        {
            var result = new StringBuilder();
            foreach (var sampleRate in sampleRates)
            {
                result.Append("[").Append(sampleRate).Append("]");
            }

            return result.ToString();
        }

        /// <summary>
        /// The disposed flag is set even when only unmanaged disposal is requested, references are
        /// cleared only for managed disposal, and the base Dispose runs even if either step throws.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                disposed = true;
                if (canDisposeManagedResources)
                {
                    router = null;
                    domainsManager = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
