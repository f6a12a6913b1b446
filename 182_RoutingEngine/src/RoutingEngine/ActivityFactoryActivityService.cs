/*
 * Decides whether a pair of validated source and destination addresses can be routed, based on the
 * signals their domains carry. Each address is looked up as a Domain through the DomainsManager
 * captured at construction. Both domains must implement ICarriesSignals and carry exactly the same
 * Signals value. Audio pairs also need a common sample rate unless the global option allows
 * mismatches. The first check that fails logs a warning and returns its Result; after Dispose, the
 * check throws ObjectDisposedException.
 */
namespace PRIRORA.RoutingEngine
{
    using System;
    using System.Diagnostics;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    
    
    internal sealed class ActivityFactoryActivityService : DisposableObject
    {
        
        /// <summary>
        /// Shared by all instances. At Warning level the Verbose entry trace is skipped, but every
        /// failure warning is written.
        /// </summary>
        private static readonly TraceSource trace = new SeverityTraceSource("RoutingEngine.SignalCompatibilityChecker", SourceLevels.Warning);
        
        private IRoutingContext context;
        
        private DomainsManager domains;
        
        /// <summary>
        /// Volatile makes a Dispose on one thread visible to the disposed check in
        /// PrintImageAndClonePane running on another.
        /// </summary>
        private volatile bool disposed;
        
        public ActivityFactoryActivityService(IRoutingContext context)
        {
            this.context = context;
            // Captured once, so every later check uses this same DomainsManager reference rather
            // than re-reading NetManager.Domains.
            this.domains = this.context.NetManager.Domains;
        }
        
        public Result PrintImageAndClonePane(StreamTokenActivityService pair, out Signals signals)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException("SignalCompatibilityChecker");
            }
            // Deferred in a lambda so the decorated description, which needs domain lookups, is
            // only built when a trace entry is actually written.
            Func<string> describe = () => pair.ToDecoratedString(this.context.NetManager, DecoratedStringFlags.Default);
            if (trace.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, string.Format("CheckSignalCompatibility({0}).", describe.Invoke()));
            }
            // The out value must be set before any return; every failure path leaves it as None.
            signals = Signals.None;
            Domain sourceDomain = this.domains.GetDomain(pair.Source.Address);
            ICarriesSignals sourceCarrier = sourceDomain as ICarriesSignals;
            if (sourceCarrier == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): source does not carry signals.", describe.Invoke());
                return Result.InsufficientSourceResources;
            }
            Domain destDomain = this.domains.GetDomain(pair.Dest.Address);
            ICarriesSignals destCarrier = destDomain as ICarriesSignals;
            if (destCarrier == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): dest does not carry signals.", describe.Invoke());
                return Result.InsufficientDestinationResources;
            }
            Signals sourceSignals = sourceCarrier.CarriedSignals;
            Signals destSignals = destCarrier.CarriedSignals;
            // Exact equality is required; domains whose Signals values differ in any way are
            // rejected, even if they partly agree.
            if (sourceSignals != destSignals)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): domains are incompatible ({1}->{2}).", describe.Invoke(), sourceSignals, destSignals);
                return Result.IncompatibleSignals;
            }
            signals = sourceSignals;
            Signals commonSignals = signals;
            // Only a value of exactly Audio triggers the sample-rate check; any other common value
            // goes straight to Ok.
            if ((commonSignals == Signals.Audio))
            {
                // A common rate of 0 is taken to mean the two domains share no audio sample rate.
                if ((NetManagerExtensions.GetCommonAudioSampleRate(this.context.NetManager, new Domain[] {
                                        sourceDomain,
                                        destDomain}) 
                            == 0))
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "CheckSignalCompatibility({0}): domains have incompatible audio sample rates.", describe.Invoke());
                    // When the option allows mismatches, the warning is still logged and the
                    // method falls through to Ok.
                    if (!global::Options.Options.AllowsRoutesWithMismatchedAudioSampleRates)
                    {
                        return Result.MismatchedSampleRates;
                    }
                }
            }
            return Result.Ok;
        }
        
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // Set first, inside the try, so new checks are refused even if clearing fails, and
                // the finally still runs base.Dispose.
                this.disposed = true;
                if (canDisposeManagedResources)
                {
                    // References are dropped only on the managed disposal path.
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
