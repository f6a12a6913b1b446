/*
 * Checks whether a validated source and destination pair can carry the same signals. Both domains
 * must expose carried signals, and those signals must be equal. For audio, the two domains must
 * also share a sample rate unless an option allows mismatched rates. The agreed signals come back
 * through the out parameter, failures are traced at warning level and returned as distinct Result
 * values, and a disposed checker throws on use.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal sealed class SignalCompatibilityChecker : DisposableObject
    {
        private IRoutingContext context;
        private DomainsManager domainsManager;
        /// <summary>
        /// Volatile, so a Dispose on another thread is visible to the next check.
        /// </summary>
        private volatile bool disposed;
        /// <summary>
        /// Shared by all instances and created with SourceLevels.Warning, so the verbose entry
        /// trace below is normally skipped.
        /// </summary>
        private static readonly TraceSource trace = new SeverityTraceSource("RoutingEngine.SignalCompatibilityChecker", SourceLevels.Warning);

        public SignalCompatibilityChecker(IRoutingContext context)
        {
            this.context = context;
            this.domainsManager = this.context.NetManager.Domains;
        }

        public Result CheckSignalCompatibility(ValidatedAddressPair pair, out Signals signals)
        {
            if (disposed)
            {
                throw new ObjectDisposedException("SignalCompatibilityChecker");
            }

            // The guard avoids building the decorated string when verbose tracing is off.
            if (trace.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "CheckSignalCompatibility(" + pair.ToDecoratedString(this.context.NetManager, DecoratedStringFlags.None) + ").");
            }

            // Set first so every early failure return leaves signals at None.
            signals = Signals.None;

            var sourceDomain = this.domainsManager.GetDomain(pair.Source.Address);

            if (!(sourceDomain is ICarriesSignals sourceDomainSignalProvider))
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): source does not carry signals.", pair.ToDecoratedString(this.context.NetManager, DecoratedStringFlags.None));
                return Result.InsufficientSourceResources;
            }

            var destDomain = this.domainsManager.GetDomain(pair.Dest.Address);

            if (!(destDomain is ICarriesSignals destDomainSignalProvider))
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): dest does not carry signals.", pair.ToDecoratedString(this.context.NetManager, DecoratedStringFlags.None));
                return Result.InsufficientDestinationResources;
            }

            var sourceDomainSignals = sourceDomainSignalProvider.CarriedSignals;
            var destDomainSignals = destDomainSignalProvider.CarriedSignals;

            // Signals must match exactly, so a source whose carried signals differ in any way from
            // the destination's is rejected.
            if (sourceDomainSignals != destDomainSignals)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): domains are incompatible ({1}->{2}).", pair.ToDecoratedString(this.context.NetManager, DecoratedStringFlags.None), sourceDomainSignals, destDomainSignals);
                return Result.IncompatibleSignals;
            }

            // Assigned before the sample-rate check, so a MismatchedSampleRates result still
            // reports the audio signals.
            signals = sourceDomainSignals;

            if (signals == Signals.Audio)
            {
                if (this.context.NetManager.GetCommonAudioSampleRate(new Domain[] { sourceDomain, destDomain }, out var sampleRates) == SampleRate.None)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): domains have incompatible audio sample rates {1}", pair.ToDecoratedString(this.context.NetManager, DecoratedStringFlags.None), FormatSampleRates(sampleRates));
                    // When the option allows mismatched rates, the mismatch is only traced and the
                    // pair passes with Ok.
                    if (!Options.Options.AllowsRoutesWithMismatchedAudioSampleRates)
                    {
                        return Result.MismatchedSampleRates;
                    }
                }
            }

            return Result.Ok;
        }

        /// <summary>
        /// Writes each rate in brackets with no separator, so two rates give [first][second].
        /// </summary>
        private string FormatSampleRates(System.Collections.Generic.IEnumerable<SampleRate> sampleRates)
        {
            var builder = new System.Text.StringBuilder();
            foreach (var rate in sampleRates)
            {
                builder.Append("[").Append(rate).Append("]");
            }

            return builder.ToString();
        }
        
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // Set first so later calls throw ObjectDisposedException rather than reach the
                // cleared fields.
                this.disposed = true;

                if (canDisposeManagedResources)
                {
                    this.context = null;
                    this.domainsManager = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
