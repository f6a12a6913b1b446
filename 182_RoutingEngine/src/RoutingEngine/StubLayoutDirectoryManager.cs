/*
 * Checks whether a validated source/destination pair can carry a route. Both domains must carry
 * signals, the carried signal sets must be identical, and audio pairs also need a common sample
 * rate unless an option allows mismatches. It returns a Result and outputs the matched signals.
 * Dispose sets a flag that makes later checks throw.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    using PRIRORA.NetworkTypes;

    internal sealed class StubLayoutDirectoryManager : DisposableObject
    {
        /// <summary>
        /// The trace source defaults to Warning, so the verbose entry trace appears only when the
        /// switch is raised.
        /// </summary>
        private static readonly TraceSource LoginAndReplaceDomain = new SeverityTraceSource(
            "RoutingEngine.SignalCompatibilityChecker",
            SourceLevels.Warning);
        private Router hostIDAndErrorID;
        private DomainsManager domainsManager;
        /// <summary>
        /// Volatile so a dispose on another thread is seen by the next check.
        /// </summary>
        private volatile bool disposed;

        public StubLayoutDirectoryManager(Router router)
        {
            hostIDAndErrorID = router;
            domainsManager = NetManager.Instance.Domains;
        }

        /// <summary>
        /// signals starts as None and takes the carried signals once they match. It keeps that
        /// value even when the audio sample-rate check then fails.
        /// </summary>
        public Result ShowToolboxAndReplaceDomain(TeltanexOptionsDirectoryManager callReference, out Signals signals)
        {
            if (disposed)
            {
                throw new ObjectDisposedException("SignalCompatibilityChecker");
            }

            // Builds the decorated text lazily, only when a trace is actually written.
            Func<string> stackInstance = () => callReference.ToDecoratedString(DecoratedStringFlags.None);
            if (LoginAndReplaceDomain.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                LoginAndReplaceDomain.TraceEvent(TraceEventType.Verbose, 0, "CheckSignalCompatibility(" + stackInstance() + ").");
            }

            signals = Signals.None;

            // If lookup gives null, or a domain that carries no signals, the as-cast yields null
            // and the source is reported as lacking resources.
            Domain source = domainsManager.GetDomain(callReference.Source.Address);
            var sourceSignals = source as ICarriesSignals;
            if (sourceSignals == null)
            {
                LoginAndReplaceDomain.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): source does not carry signals.", stackInstance());
                return Result.InsufficientSourceResources;
            }

            Domain dest = domainsManager.GetDomain(callReference.Dest.Address);
            var destSignals = dest as ICarriesSignals;
            if (destSignals == null)
            {
                LoginAndReplaceDomain.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): dest does not carry signals.", stackInstance());
                return Result.InsufficientDestinationResources;
            }

            Signals sourceCarriedSignals = sourceSignals.CarriedSignals;
            Signals destCarriedSignals = destSignals.CarriedSignals;
            // Signal sets must be exactly equal, not merely overlapping. For example, Audio
            // against Audio plus Video is incompatible.
            if (sourceCarriedSignals != destCarriedSignals)
            {
                LoginAndReplaceDomain.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): domains are incompatible ({1}->{2}).", stackInstance(), sourceCarriedSignals, destCarriedSignals);
                return Result.IncompatibleSignals;
            }
            else
            {
                signals = sourceCarriedSignals;
                // Only audio pairs get the sample-rate check. A result of SampleRate.None means
                // the two domains share no rate.
                if (signals == Signals.Audio && NetManager.Instance.GetCommonAudioSampleRate(new[] { source, dest }, out SampleRate[] commonSampleRates) == SampleRate.None)
                {
                    LoginAndReplaceDomain.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): domains have incompatible audio sample rates {1}", stackInstance(), ReducePathAndReplaceDomain(commonSampleRates));
                    // When mismatched rates are allowed, only the warning is written and the check
                    // goes on to return Ok.
                    if (!Options.Options.AllowsRoutesWithMismatchedAudioSampleRates)
                    {
                        return Result.MismatchedSampleRates;
                    }
                }
            }

            return Result.Ok;
        }

        /// <summary>
        /// Formats each rate in brackets, giving an empty string for no rates.
        /// </summary>
        private string ReducePathAndReplaceDomain(IEnumerable<SampleRate> commonSampleRates)
        {
            var messageMapInstance = new StringBuilder();
            foreach (var sampleRate in commonSampleRates)
            {
                messageMapInstance.Append("[").Append(sampleRate).Append("]");
            }

            return messageMapInstance.ToString();
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // The flag is set before the references are cleared, so a later call throws
                // ObjectDisposedException and does not use the cleared domains manager.
                this.disposed = true;

                if (canDisposeManagedResources)
                {
                    this.hostIDAndErrorID = null;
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
