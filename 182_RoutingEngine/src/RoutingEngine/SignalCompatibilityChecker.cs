/*
 * Decides whether a validated source and dest can be routed together by comparing the signals
 * their domains carry and, for audio, whether they share a sample rate. Both domains are looked up
 * through the domain manager captured at construction. Checks stop at the first failure with a
 * specific result, and the matched signals come back through an out parameter. Disposal sets a
 * flag that makes later checks throw and drops the router and manager references.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Checks whether the source and dest of a <see cref="ValidatedAddressPair"/> carry compatible signals.
    /// </summary>
    sealed class SignalCompatibilityChecker : DisposableObject
    {
        private Router router;
        private DomainsManager domainsManager;
        private volatile bool disposed;

        public SignalCompatibilityChecker(Router router)
        {
            this.router = router;
            domainsManager = NetManager.Instance.Domains;
        }

        private static readonly TraceSource trace = new SeverityTraceSource("RoutingEngine.SignalCompatibilityChecker", SourceLevels.Warning);
        /// <summary>
        /// Checks to see if source/dest addresses are compatible.
        /// </summary>
        /// <param name="validatedPair"></param>
        /// <param name="signals"></param>
        /// <returns></returns>
        public Result CheckSignalCompatibility(ValidatedAddressPair validatedPair, out Signals signals)
        {
            // The flag is volatile so a disposal on another thread is seen here; without this
            // check the nulled domainsManager would be used below.
            if (disposed)
            {
                throw new ObjectDisposedException("SignalCompatibilityChecker");
            }

            // The delegate defers building the decorated string, which looks up both domains; on
            // the verbose path it is only built when that level is enabled.
            Func<string> label = () => validatedPair.ToDecoratedString(default(DecoratedStringFlags));

            if (trace.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "CheckSignalCompatibility(" + label() + ").");
            }

            // - does domain have the same signals as path/subpaths?
            signals = Signals.None;

            // signals was set to None before any lookup, so every early return below hands None
            // back to the caller.
            Domain sourceDomain = domainsManager.GetDomain(validatedPair.Source.Address);
            var sourceCarrier = sourceDomain as ICarriesSignals;
            // A null lookup also fails the cast, so a missing source gives the same result as a
            // domain that carries no signals.
            if (sourceCarrier == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): source does not carry signals.", label());
                return Result.InsufficientSourceResources;
            }

            Domain destDomain = domainsManager.GetDomain(validatedPair.Dest.Address);
            var destCarrier = destDomain as ICarriesSignals;
            if (destCarrier == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): dest does not carry signals.", label());
                return Result.InsufficientDestinationResources;
            }

            Signals sourceSignals = sourceCarrier.CarriedSignals;
            Signals destSignals = destCarrier.CarriedSignals;
            // Equality is exact: any difference between the two values fails, and signals stays
            // None.
            if (sourceSignals != destSignals)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): domains are incompatible ({1}->{2}).", label(), sourceSignals, destSignals);
                return Result.IncompatibleSignals;
            }

            // Set only once both sides match, so later failures still report the matched signals.
            signals = sourceSignals;

            // - check dest and source domain if it has the same sample rate
            SampleRate[] sampleRates;
            // Only audio is checked for rates; a default SampleRate from the common-rate call
            // means no shared rate exists, and the out array supplies the rates for the warning.
            if (signals == Signals.Audio && 
                NetManager.Instance.GetCommonAudioSampleRate(new[] {sourceDomain, destDomain}, out sampleRates) == default(SampleRate))
            {
                trace.TraceEvent(TraceEventType.Warning, 0, 
                    "CheckSignalCompatibility({0}): domains have incompatible audio sample rates {1}", label(), FormatSampleRates(sampleRates));             
                // With the option enabled, the mismatch is only logged and the method still
                // returns Ok with signals set to Audio.
                if (!Options.Options.AllowsRoutesWithMismatchedAudioSampleRates)
                {
                    return Result.MismatchedSampleRates;
                }
            }
            return Result.Ok;
        }

        /// <summary>
        /// Provides a more concise representation of the incompatible audio types.
        /// </summary>
        /// <param name="sampleRates"></param>
        /// <returns></returns>
        private string FormatSampleRates(IEnumerable<SampleRate> sampleRates)
        {
            StringBuilder sb = new StringBuilder();
            // Two rates A and B format as "[A][B]"; an empty sequence gives an empty string.
            foreach (var rate in sampleRates)
            {
                sb.Append("[").Append(rate).Append("]");
            }
            return sb.ToString();
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // Setting the flag first makes concurrent or later checks throw, and the finally
                // block still runs base disposal if clearing fails.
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
