/*
 * Decides whether a validated source and destination can be joined by comparing the signals their
 * domains carry. The checks run in a fixed order: the source carries signals, the destination
 * carries signals, both carry the same signals, and for audio, the two share a sample rate. The
 * first failing check's result is returned. The out parameter holds the shared signals once the
 * signal sets match, and None on the earlier failures. A missing common audio sample rate is
 * logged and, when the option allows it, tolerated. After disposal every call throws
 * ObjectDisposedException.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using JetBrains.Annotations;
using Options;
using System;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine {
  internal sealed class SignalCompatibilityChecker : DisposableObject {
    [NotNull]
    private static readonly TraceSource ClassTraceSource = new PRIRORA.Severity.SeverityTraceSource("RoutingEngine.SignalCompatibilityChecker", SourceLevels.Warning);
    [CanBeNull]
    private IRoutingContext context;
    [CanBeNull]
    private DomainsManager domains;
    /// <summary>
    /// Volatile so that a disposal made on another thread is seen by the check at the start of
    /// CheckSignalCompatibility.
    /// </summary>
    private volatile bool disposed;

    public SignalCompatibilityChecker([NotNull] IRoutingContext context) {
      this.context = context;
      domains = this.context.NetManager.Domains;
    }

    public Result CheckSignalCompatibility([NotNull] ValidatedAddressPair pair, out Signals signals) {
      if (disposed) {
        throw new ObjectDisposedException("SignalCompatibilityChecker");
      }
      // The decorated description is built lazily, only on the paths that actually emit a trace
      // event.
      Func<string> describe = () => pair.ToDecoratedString(context.NetManager, default(DecoratedStringFlags));
      if (ClassTraceSource.Switch.ShouldTrace(TraceEventType.Verbose)) {
        ClassTraceSource.TraceEvent(TraceEventType.Verbose, 0, string.Format("CheckSignalCompatibility({0}).", describe()));
      } // if
      // Assigned before any early return so every failure path leaves signals defined as None.
      signals = Signals.None;
      Domain source = domains.GetDomain(pair.Source.Address);
      var sourceCarrying = source as ICarriesSignals;
      if (sourceCarrying == null) {
        ClassTraceSource.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): source does not carry signals.", describe());
        return Result.InsufficientSourceResources;
      }
      Domain dest = domains.GetDomain(pair.Dest.Address);
      var destCarrying = dest as ICarriesSignals;
      if (destCarrying == null) {
        ClassTraceSource.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): dest does not carry signals.", describe());
        return Result.InsufficientDestinationResources;
      }
      Signals sourceSignals = sourceCarrying.CarriedSignals;
      Signals destSignals = destCarrying.CarriedSignals;
      // The two signal values must be exactly equal; any difference is reported as incompatible.
      if (sourceSignals != destSignals) {
        ClassTraceSource.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): domains are incompatible ({1}->{2}).", describe(), sourceSignals, destSignals);
        return Result.IncompatibleSignals;
      }
      signals = sourceSignals;
      // Only audio gets a further check; every other signal value goes straight to Ok.
      switch (signals) {
      case Signals.Audio:
        if (context.NetManager.GetCommonAudioSampleRate(new[] {source, dest}) == NetworkTypes.SampleRate.None) {
          ClassTraceSource.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): domains have incompatible audio sample rates.", describe());
          // With the option set, the mismatch leaves only the warning and the method falls through
          // to Ok.
          if (!Options.Options.AllowsRoutesWithMismatchedAudioSampleRates) {
            return Result.MismatchedSampleRates;
          } // if
        } // if
        break;
      } // switch
      return Result.Ok;
    }

    #region Disposable
    protected override void Dispose(bool canDisposeManagedResources) {
      try {
        // The flag is set before the references are cleared and regardless of which dispose path
        // is taken.
        disposed = true;
        if (canDisposeManagedResources) {
          // Set reference fields to null
          context = null;
          domains = null;
        } // if
      } // try
      finally {
        base.Dispose(canDisposeManagedResources);
      } // finally
    } // Dispose()
    #endregion Disposable
  }
}
