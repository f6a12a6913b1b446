namespace PRIRORA.RoutingEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;

    using PRIRORA.NetworkTypes;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// An object that performs compatibility tests on a source and destination resource.
    /// </summary>
    internal sealed class SignalCompatibilityChecker : DisposableObject
    {
        /// <summary>
        /// Initializes new instance of the <see cref="SignalCompatibilityChecker"/> class.
        /// </summary>
        /// <param name="context">The <see cref="IRoutingContext"/>.</param>
        public SignalCompatibilityChecker(IRoutingContext context)
        {
            this.context = context;
            this.domains = this.context.NetManager.Domains;
        }

        #region Fields

        private static readonly TraceSource trace
            = new SeverityTraceSource("RoutingEngine.SignalCompatibilityChecker", SourceLevels.Warning);

        private IRoutingContext context;
        
        private DomainsManager domains;

        private volatile bool disposed;
        
        #endregion Fields

        #region Public Methods

        /// <summary>
        /// Performs signal compatibility checking between a source and destination address.
        /// </summary>
        /// <param name="entry">An address pair.</param>
        /// <param name="signals">
        /// An output variable that is set to a valid value if and only if the routing operation
        /// results in a Routing Operation Result of <see cref="Result.Ok"/>.
        /// </param>
        /// <returns>The routing operation result.</returns>
        /// <remarks>
        /// n.b.: caller should resolve aliases before this operation.
        /// </remarks>
        public Result CheckSignalCompatibility(ValidatedAddressPair entry, out Signals signals)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("SignalCompatibilityChecker");
            }

            // The pair description is built lazily, so the lookup cost is paid only when something
            // is actually traced.
            Func<string> dumpSource = () => entry.ToDecoratedString(this.context.NetManager, DecoratedStringFlags.DefaultFlags);

            // The verbose trace is guarded by the switch level because string.Format runs before
            // TraceEvent is called.
            if (SignalCompatibilityChecker.trace.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                SignalCompatibilityChecker.trace.TraceEvent(
                    TraceEventType.Verbose, 0, string.Format("CheckSignalCompatibility({0}).", dumpSource()));
            }
            
            // The out value stays at its default unless the signal kinds match, so callers must
            // rely on it only after an Ok result.
            signals = default(Signals);
            var source = this.domains.GetDomain(entry.Source.Address);
            // The source is checked first, so a pair where neither end carries signals is reported
            // as a source failure.
            if (!(source is ICarriesSignals sourceCarriesSignals))
            {
                SignalCompatibilityChecker.trace.TraceEvent(
                    TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): source does not carry signals.", dumpSource());

                return Result.InsufficientSourceResources;
            }

            var dest = this.domains.GetDomain(entry.Dest.Address);
            if (!(dest is ICarriesSignals destCarriesSignals))
            {
                SignalCompatibilityChecker.trace.TraceEvent(
                    TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): dest does not carry signals.", dumpSource());

                return Result.InsufficientDestinationResources;
            }

            var sourceSignals = sourceCarriesSignals.CarriedSignals;
            var destSignals = destCarriesSignals.CarriedSignals;
            
            // Both ends must carry exactly the same signals. A partial overlap counts as
            // incompatible.
            if (sourceSignals != destSignals)
            {
                SignalCompatibilityChecker.trace.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "CheckSignalCompatibility({0}): domains are incompatible ({1}->{2}).",
                    dumpSource(),
                    sourceSignals,
                    destSignals);

                return Result.IncompatibleSignals;
            }
            
            // Signals is set once the kinds match, so it also holds a value when the sample-rate
            // check fails. Callers should treat it as valid only on an Ok result.
            signals = sourceSignals;
            // Sample rates are compared only for pure audio. An undefined common rate between the
            // two domains means they have no shared rate.
            if (signals == Signals.Audio
                && NetManagerExtensions.GetCommonAudioSampleRate(
                    this.context.NetManager, new Domain[] { source, dest }, out SampleRate[] sampleRates) == SampleRate.UndefinedRate)
            {
                SignalCompatibilityChecker.trace.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "CheckSignalCompatibility({0}): domains have incompatible audio sample rates {1}",
                    dumpSource(),
                    this.DescribeSampleRates(sampleRates));

                // The mismatch is always logged. Whether it rejects the route depends on the
                // global option.
                if (!Options.Options.AllowsRoutesWithMismatchedAudioSampleRates)
                {
                    return Result.MismatchedSampleRates;
                }
            }

            return Result.Ok;
        }

        #endregion Public Methods

        /// <summary>
        /// Describes a sequence of audio sample rates.
        /// </summary>
        /// <param name="sampleRates">A sequence of <see cref="SampleRate"/>.</param>
        /// <returns>A <see cref="string"/> containing the descriptions of the <paramref name="sampleRates"/> sequence.</returns>
        private string DescribeSampleRates(IEnumerable<SampleRate> sampleRates)
        {
            var sb = new StringBuilder();
            foreach (var sampleRate in sampleRates)
            {
                sb.Append('[').Append(sampleRate).Append(']');
            }

            return sb.ToString();
        }

        #region Protected Methods (1)

        /// <inheritdoc/>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // Disposed is set first so later calls fail with ObjectDisposedException rather
                // than a null reference.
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
        #endregion Protected Methods
    }
}
