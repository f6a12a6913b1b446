/*
 * Decides whether a validated source and destination can be joined, and reports their shared
 * signal type through an out parameter. Both addresses are looked up as domains. Each must carry
 * signals, and both must carry the same signals; otherwise a specific failure Result is returned.
 * Audio pairs must also share a sample rate unless the options allow mismatches. The checker
 * refuses calls once disposed.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace PRIRORA.RoutingEngine
{
    internal sealed class SignalCompatibilityChecker : DisposableObject
    {
        private Router router;
        private DomainsManager domains;
        /// <summary>
        /// Volatile so that a call on another thread sees the disposal; it is set before the
        /// references are cleared.
        /// </summary>
        private volatile bool isDisposed;

        /// <summary>
        /// Created at Warning level, so verbose messages are emitted only when the switch is
        /// raised.
        /// </summary>
        static readonly TraceSource Tracer = new SeverityTraceSource("RoutingEngine." + nameof(SignalCompatibilityChecker), SourceLevels.Warning);

        public SignalCompatibilityChecker(Router router)
        {
            this.router = router;
            domains = NetManager.Instance.Domains;
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                isDisposed = true;
                if (canDisposeManagedResources)
                {
                    // dispose managed resources by setting references to null
                    router = null;
                    domains = null;
                }
            }
            finally
            {
                // call base class implementation
                base.Dispose(canDisposeManagedResources);
            }
        }

        public Result CheckSignalCompatibility(ValidatedAddressPair pair, out Signals signals)
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(nameof(SignalCompatibilityChecker));
            }

            string DescribePair()
            {
                return pair.ToDecoratedString(default(DecoratedStringFlags));
            }

            // Guarded so the pair description is not formatted when verbose tracing is off.
            if (Tracer.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                Tracer.TraceEvent(TraceEventType.Verbose, 0, "CheckSignalCompatibility(" + DescribePair() + ").");
            }

            // Set before any early return, so callers get None on every failure up to the signal
            // comparison; a sample-rate failure still reports Audio.
            signals = Signals.None;
            // The source is checked first, so a pair where neither side carries signals reports
            // the source failure.
            var sourceDomain = domains.GetDomain(pair.Source.Address);
            if (!(sourceDomain is ICarriesSignals sourceCarrier))
            {
                Tracer.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): source does not carry signals.", DescribePair());
                return Result.InsufficientSourceResources;
            }

            var destDomain = domains.GetDomain(pair.Dest.Address);
            if (!(destDomain is ICarriesSignals destCarrier))
            {
                Tracer.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): dest does not carry signals.", DescribePair());
                return Result.InsufficientDestinationResources;
            }

            Signals sourceSignals = sourceCarrier.CarriedSignals;
            Signals destSignals = destCarrier.CarriedSignals;

            // Requires exact equality of the two carried signal values.
            if (sourceSignals != destSignals)
            {
                Tracer.TraceEvent(TraceEventType.Warning, 0,
                    "CheckSignalCompatibility({0}): domains are incompatible ({1}->{2}).", DescribePair(), sourceSignals, destSignals);
                return Result.IncompatibleSignals;
            }
            signals = sourceSignals;

            // check for matching audio sample rates
            if (signals == Signals.Audio)
            {
                // find the common sample rate
                if (NetManager.Instance.GetCommonAudioSampleRate(new[] { sourceDomain, destDomain }, out SampleRate[] commonRates) == SampleRate.None)
                {
                    Tracer.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): domains have incompatible audio sample rates {1}",
                        DescribePair(), FormatSampleRates(commonRates));
                    // When the option allows mismatches, the warning is still traced but the pair
                    // falls through to Ok.
                    if (!Options.Options.AllowsRoutesWithMismatchedAudioSampleRates)
                    {
                        return Result.MismatchedSampleRates;
                    }
                }
            }

            return Result.Ok;
        }

        /// <summary>
        /// Wraps each rate in brackets with no separator, so two rates A and B give "[A][B]"; an
        /// empty sequence gives an empty string.
        /// </summary>
        private string FormatSampleRates(System.Collections.Generic.IEnumerable<SampleRate> sampleRates)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (var rate in sampleRates)
            {
                stringBuilder.Append("[").Append(rate).Append("]");
            }
            return stringBuilder.ToString();
        }
    }
}
