/*
 * Decides whether a route can join the source and destination of an address pair by comparing the
 * signals their domains carry. The check looks both domains up in the shared domains manager,
 * requires each to implement ICarriesSignals, and requires the two carried signal values to match.
 * For AudioDv it also asks the net manager for a common audio sample rate. Dispose raises a
 * volatile flag so that later checks throw, then drops the manager references.
 */
using System;
using System.Diagnostics;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal sealed class PaneSettingsEditorSerializer : DisposableObject
    {
        private Router router;
        private DomainsManager domains;
        /// <summary>
        /// Volatile so that a check running on another thread sees a disposal that has already
        /// happened.
        /// </summary>
        private volatile bool disposed;

        public PaneSettingsEditorSerializer(Router parentRouter)
        {
            router = parentRouter;
            domains = NetManager.Instance.Domains;
        }

        #region Signal Compatibility Checking

        /// <summary>
        /// Check that the domain at address src is compatible with the one at address dst
        /// </summary>
        /// <param name="src">Address of the source ofdomain</param>
        /// <param name="dst">Address of the destination domain</param>
        /// <param name="carried">If the return is not IncompatibleSignals, the domain's signal property is stored here.</param> 
        /// <returns>A conventional result code.</returns>
        ///
        private static readonly TraceSource trace = new SeverityTraceSource("RoutingEngine.SignalCompatibilityChecker", SourceLevels.Warning);
        /// <summary>
        /// Tests in a fixed order (source carries signals, destination carries signals, signals
        /// match, sample rates) and returns the code of the first test that fails; carried holds
        /// the signals only when the signals matched.
        /// </summary>
        public Result HideStubAndReplaceBuilder(AssistantListEditorSerializer pair, out Signals carried)
        {
            // Local function so the decorated text, which needs a domain lookup per address, is
            // built only when a trace line is written.
            string DecoratedPair() => pair.ToDecoratedString(DecoratedStringFlags.Normal);

            if (disposed) throw new ObjectDisposedException("SignalCompatibilityChecker");

            // Guarded so the concatenation runs only when verbose tracing is on.
            if (trace.Switch.ShouldTrace(TraceEventType.Verbose))
                trace.TraceEvent(TraceEventType.Verbose, 0,
                    "CheckSignalCompatibility(" + DecoratedPair() + ").");

            // An out parameter must be assigned before any return, so each early failure reports
            // zero.
            carried = 0;

            // A null lookup result is not ICarriesSignals, so an unknown source also gives
            // InsufficientSourceResources.
            var source = domains.GetDomain(pair.Source.Address);
            if (!(source is ICarriesSignals))
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                            "CheckSignalCompatibility({0}): source does not carry signals.",
                            DecoratedPair());
                return Result.InsufficientSourceResources;
            }

            var dest = domains.GetDomain(pair.Dest.Address);
            if (!(dest is ICarriesSignals))
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                            "CheckSignalCompatibility({0}): dest does not carry signals.",
                            DecoratedPair());
                return Result.InsufficientDestinationResources;
            }

            var sourceCarriedSignals = ((ICarriesSignals)source).CarriedSignals;
            var destCarriedSignals = ((ICarriesSignals)dest).CarriedSignals;

            if (sourceCarriedSignals != destCarriedSignals)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                            "CheckSignalCompatibility({0}): domains are incompatible ({1}->{2}).",
                            DecoratedPair(), sourceCarriedSignals, destCarriedSignals);
                return Result.IncompatibleSignals;
            }
            // Set only after the match, so IncompatibleSignals and the earlier failures leave
            // carried at zero.
            carried = sourceCarriedSignals;

            // Check audio sample rate compatibility.
            if (carried == Signals.AudioDv
                && NetManager.Instance.GetCommonAudioSampleRate(new[] { source, dest },
                    out SampleRate[] supportedRates) == SampleRate.Undefined)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "CheckSignalCompatibility({0}): domains have incompatible audio sample rates {1}",
                    DecoratedPair(), FormatSampleRates(supportedRates));
                // With the option on, the mismatch is only logged and the pair still returns Ok
                // with carried set to AudioDv.
                if (!Options.Options.AllowsRoutesWithMismatchedAudioSampleRates)
                    return Result.MismatchedSampleRates;
            }

            return Result.Ok;
        }

        /// <summary>
        /// Brackets each rate in order, for example two rates A and B give "[A][B]"; no rates give
        /// an empty string.
        /// </summary>
        private string FormatSampleRates(System.Collections.Generic.IEnumerable<SampleRate> rates)
        {
            StringBuilder builder = new StringBuilder();
            foreach (var rate in rates)
            {
                builder.Append("[").Append(rate).Append("]");
            }
            return builder.ToString();
        }

        #endregion Signal Compatibility Checking

        #region IDisposable

        /// <summary>
        /// Disposes of resources implemented by this class.
        /// </summary>
        /// <param name="canDisposeManagedResources"><see langword="true"/> if managed resources can be disposed; otherwise <see langword="false"/>.</param>
        /// <remarks>Derived classes would override this method to dispose their own resources sets, being ensured to call the base method last.</remarks>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // Set before the managed branch, so it is raised even when only unmanaged cleanup
                // runs.
                disposed = true;

                if (canDisposeManagedResources)
                {
                    router = null;
                    domains = null;
                }
            }
            finally
            {
                // In finally so base disposal still runs if clearing the fields throws.
                base.Dispose(canDisposeManagedResources);
            }
        }

        #endregion IDisposable
    }
}
