using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Common.AudioUtils
{
    /// <summary>
    /// An abstract class for implementations of the IPanner interface.
    /// </summary>
    public abstract class Panner : IPanner, IPannerGains
    {
        protected static readonly double s_nominalPlus3dB;
        protected static readonly double s_nominalMinus3dB;

        /// <summary>
        /// Gains are cached per source and destination pair, so this must return the same value for
        /// the same inputs until InvalidateAllGains is called.
        /// </summary>
        protected abstract double CalculatePanGain(FormatComponent sourceComponent, FormatComponent destComponent);
        protected abstract bool ParameterIsActive(PanParameter panParameter, FormatComponent sourceComponent, FormatComponent destComponent);

        static Panner()
        {
            // Nominal +3dB = sqrt(2)
            s_nominalPlus3dB = Math.Sqrt(2);

            // Nominal -3dB = 1/sqrt(2)
            s_nominalMinus3dB = 1.0 / s_nominalPlus3dB;
        }

        protected readonly Object m_lock = new Object();
        /// <summary>
        /// Keyed by source component, then by destination component. Keeping the outer keys lets a
        /// folddown change clear the inner gains without dropping the sources.
        /// </summary>
        private readonly Dictionary<FormatComponent
                                  , Dictionary<FormatComponent, double>> gainCache = new Dictionary<FormatComponent
                                                                                                  , Dictionary<FormatComponent, double>>();
        protected IReadOnlyList<FormatComponent> SourceFormatComponents { get; private set; }
        int IPannerGains.NumInUseSourceLegs { get { lock (m_lock) return this.SourceFormatComponents == null ? 0 : this.SourceFormatComponents.Count; } }

        protected IProvidesXyPannerFolddownParams XyPannerFolddownParams { get; private set; }

        public event EventHandler GainCalculationsChanged;

        protected Panner()
        {
        }

        private void OnGainCalculationsChanged()
        {
            GainCalculationsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A list holding only one null entry counts as no sources, so an unset panner gives 0 for
        /// every leg.
        /// </summary>
        public void SetSourceFormatComponents(IReadOnlyList<FormatComponent> formatComponents)
        {
            // The code below assumes there is at least one source leg, so convert a single-leg null configuration to null.
            if (formatComponents != null && formatComponents.Count == 1 && formatComponents[0] == null)
                formatComponents = null;

            lock (m_lock)
            {
                // Copy, for safety (so we won't be affected by unknown changes to the list).
                this.SourceFormatComponents = formatComponents != null
                                                ? formatComponents.ToArray()
                                                : null;
            }

            // Gains need to be recalculated, even if the list hasn't changed (i.e. been changed
            // to another list containing the same values).
            this.InvalidateAllGains(invalidateSources: true);
        }
        
        public double GetPanningGain(FormatComponent destComponent, int sourceLegIndex)
        {
            double retVal;

            lock (m_lock)
            {
                // If the dest component is null (might happen when an input changes format) return 0.
                if (destComponent == null)
                {
                    return 0.0;
                }

                // If the source list hasn't been set yet or the requested leg is beyond the end of
                // the list, return 0.
                if (this.SourceFormatComponents == null || sourceLegIndex >= this.SourceFormatComponents.Count)
                {
                    return 0.0;
                }

                // Invalid source leg index => debug assert, return 0.
                if (sourceLegIndex < 0)
                {
                    PriroraAssert.Assert(false, $"Panner.GetPanningGain given invalid sourceLegIndex {sourceLegIndex}");
                    return 0.0;
                }

                var sourceComponent = this.SourceFormatComponents[sourceLegIndex];

                Dictionary<FormatComponent, double> sourceGains;
                if (!gainCache.TryGetValue(sourceComponent, out sourceGains))
                {
                    gainCache.Add(sourceComponent, sourceGains = new Dictionary<FormatComponent, double>());
                }

                if (!sourceGains.TryGetValue(destComponent, out retVal))
                {
                    // CalculatePanGain runs inside m_lock, so overrides must not take other locks
                    // that could wait on this one.
                    sourceGains.Add(destComponent, retVal = this.CalculatePanGain(sourceComponent, destComponent));
                }
            }

            return retVal;
        }

        protected void InvalidateAllGains(bool invalidateSources = false)
        {
            lock (m_lock)
            {
                // A source change drops every entry, while a folddown change only clears the
                // destination gains under each source it keeps.
                if (invalidateSources)
                {
                    gainCache.Clear();
                }
                else
                {
                    foreach (var sameSourceGains in gainCache.Values)
                    {
                        sameSourceGains.Clear();
                    }
                }
            }
        }

        public bool ParameterIsActive(PanParameter panParameter, FormatComponent destComponent)
        {
            IReadOnlyList<FormatComponent> sources;
            // The list is taken as a snapshot and then walked outside the lock.
            // SetSourceFormatComponents stores a fresh copy rather than changing this one.
            lock (m_lock) sources = this.SourceFormatComponents;

            var retVal = false;
            if (sources != null)
            {
                foreach (var source in sources)
                {
                    retVal |= this.ParameterIsActive(panParameter, source, destComponent);
                    if (retVal) break;
                }
            }
            return retVal;
        }

        protected void HandlePannerFolddownParamsChange(object sender, EventArgs e)
        {
            this.HandlePannerFolddownParamsChange();
        }

        protected void HandlePannerFolddownParamsChange()
        {
            // More downstream functions don't use folddownParams, but might before we get back
            // to the owning Channel/Input/etc. So recalculate here, and also pass along the
            // event downstream, to give downstream stuff the chance to recalculate as well.
            
            // Do nothing until there are source leg(s) to pan.
            if (this.SourceFormatComponents == null) return;

            // The cache is cleared before listeners are told, so any gain they read back is
            // recalculated with the new folddown settings.
            this.InvalidateAllGains();
            this.OnGainCalculationsChanged();
        }

        public void SetPannerFolddownParams(IProvidesXyPannerFolddownParams newFolddownParams)
        {
            var doUpdates = false;
            lock (m_lock)
            {
                // Setting the same object again does nothing, so the handler is never attached
                // twice.
                if (newFolddownParams != this.XyPannerFolddownParams)
                {
                    doUpdates = true;
                    if (this.XyPannerFolddownParams != null)
                    {
                        this.XyPannerFolddownParams.FolddownParamsChanged -= this.HandlePannerFolddownParamsChange;
                    }
                    this.XyPannerFolddownParams = newFolddownParams;
                    // Passing null detaches the old handler and attaches no new one.
                    if (newFolddownParams != null)
                        newFolddownParams.FolddownParamsChanged += this.HandlePannerFolddownParamsChange;
                }
            }

            if (doUpdates)
            {
                this.HandlePannerFolddownParamsChange();
            }
        }

        protected double PanCrossFadeGain(double sourcePos, double desiredDestPos, double? nextDestPos)
        {
            // If there is no secondary destination, just feed the primary.
            if (!nextDestPos.HasValue)
                return 1;

            // If sourcePos == desiredPos just pass that signal.
            if (sourcePos == desiredDestPos)
                return 1;

            // If sourcePos == nextDestPos don't pass that signal.
            if (sourcePos == nextDestPos.Value)
                return 0;

            // This gives the source's fraction of the way from the desired position to the next
            // one. For example, source 0.25, desired 0, next 1 gives 0.25 and a gain of cos(π/8) ≈
            // 0.924. A source on the far side of the next position gives 1 or more, and the gain
            // is 0.
            var cutoff = (sourcePos - desiredDestPos) / (nextDestPos.Value - desiredDestPos);
            if (cutoff >= 1)
                return 0;

            var retVal = Math.Cos(cutoff * Math.PI / 2);

            return retVal;
        }
    }
}
