/*
 * Checks whether a validated source and destination can carry the same kind of signal.
 * CheckSignalCompatibility looks up both domains, requires each to carry signals, and requires
 * their carried signals to match exactly. For audio it also requires a common sample rate, unless
 * a global option allows mismatched rates. Every failure is traced as a warning through a shared
 * trace source, and the matched signals are returned through an out parameter.
 */
namespace PRIRORA.RoutingEngine
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;

    using SolraLor;
    using SolraLor.Domains;

    using NetworkTypes;

    using Severity;

    using UtilsLib;

    internal sealed class SignalCompatibilityChecker : DisposableObject
    {
        /// <summary>
        /// Shared by all instances and set to Warning, so the Verbose entry trace is normally
        /// skipped.
        /// </summary>
        private static readonly TraceSource trace = new SeverityTraceSource("RoutingEngine.SignalCompatibilityChecker", SourceLevels.Warning);
        private IRoutingContext              context; 
        private DomainsManager               domains;
        /// <summary>
        /// Volatile so that a dispose on one thread is seen by a check running on another.
        /// </summary>
        private volatile bool                disposed;

        public SignalCompatibilityChecker(IRoutingContext context)
        {
            this.context = context;
            this.domains = this.context.NetManager.Domains;
        }

        public Result CheckSignalCompatibility(ValidatedAddressPair pair, out Signals signals)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("SignalCompatibilityChecker");
            }
            Debug.Assert(pair.Source != null && pair.Dest != null, "Invalid connection 'candidate'");
            // The description is built lazily, so the domain lookups it needs happen only when a
            // message is actually traced.
            Func<string> describe = () => pair.ToDecoratedString(this.context.NetManager, DecoratedStringFlags.Default);
            if (trace.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "CheckSignalCompatibility(" + describe() + ").");
            }
            // Set before any lookup, so every failing return leaves signals at zero.
            signals = 0;
            var sourceDomain = this.domains.GetDomain(pair.Source.Address);
            var source = sourceDomain as ICarriesSignals;
            if (null == source)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): source does not carry signals.", describe());
                return Result.InsufficientSourceResources;
            }
            var destDomain = this.domains.GetDomain(pair.Dest.Address);
            var dest = destDomain as ICarriesSignals;
            if (null == dest)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): dest does not carry signals.", describe());
                return Result.InsufficientDestinationResources;
            }
            var sourceSignals = source.CarriedSignals;
            var destSignals = dest.CarriedSignals;
            // The comparison is exact equality, so a source whose signals only overlap the
            // destination's still counts as incompatible.
            if (sourceSignals != destSignals)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): domains are incompatible ({1}->{2}).", describe(), sourceSignals, destSignals);
                return Result.IncompatibleSignals;
            }
            // From here on, signals holds the matched value even when the sample-rate check later
            // fails.
            signals = sourceSignals; 
            if (signals == Signals.Audio)
            {
                SampleRate[] sampleRates;
                // The shared call returns NoSampleRate when the two domains have no rate in
                // common, and reports each domain's rates through sampleRates for the message.
                if (this.context.NetManager.GetCommonAudioSampleRate(new[] { sourceDomain, destDomain }, out sampleRates) == SampleRate.NoSampleRate)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): domains have incompatible audio sample rates {1}", describe(), this.FormatSampleRates(sampleRates));
                    // When the option allows mismatched rates, the warning is still traced, but
                    // the method goes on to return Ok.
                    if (!global::Options.Options.AllowsRoutesWithMismatchedAudioSampleRates)
                    {
                        return Result.MismatchedSampleRates;
                    }
                }
            }
            return Result.Ok;
        }

        private string FormatSampleRates(System.Collections.Generic.IEnumerable<SampleRate> sampleRates)
        {
            StringBuilder builder = new StringBuilder();
            foreach (var v in sampleRates)
            {
                // Each rate is wrapped in its own brackets with no separator, so two rates print
                // as two bracketed values side by side.
                builder.Append("[").Append(v).Append("]");
            }
            return builder.ToString();
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // The flag is set whichever way Dispose is called, so later checks throw even on
                // the finalizer path.
                this.disposed = true;
                if (canDisposeManagedResources)
                {
                    this.context = null;
                    this.domains = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
