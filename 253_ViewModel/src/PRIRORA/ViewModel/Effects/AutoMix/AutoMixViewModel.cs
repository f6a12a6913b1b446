/*
 * View model for a mixing effect whose number of bands comes from its effect type. The constructor
 * adds an output gain control and its label, then one numbered band per channel. LoadInScope binds
 * the gain and label under the "Control." prefix. It then hands the same scope to every band so
 * each band binds its own controls. Dispose clears these references, so loading has to happen
 * between construction and disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.ViewModel.Effects.AutoMix
{
    using UIFramework.Assigner;
    using UIFramework;
    using NetworkTypes;

    public abstract class AutoMixViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        protected AutoMixViewModel(EffectsRackType effectType)
        {
            EffectType = effectType;
            AddChildren(new ViewModel[] { Gain = new SelectableRealAssignerControlData(),
                                          GainLabel = new LabelDisplayViewModel() });
            // EffectType must already be set because GetBandCount reads it here. For AutoGain12
            // this creates bands numbered 1 to 12.
            AddChildren(Bands = CreateBands(GetBandCount(EffectType)));
        }

        public EffectsRackType EffectType { get; private set; }

        public BandViewModel[] Bands { get; private set; }

        public SelectableRealAssignerControlData Gain { get; private set; }

        public LabelDisplayViewModel GainLabel { get; private set; }

        /// <summary>
        /// A new array is built on every read, with one meter per band in band order.
        /// </summary>
        public MeterViewModel[] OverviewMeters { get { return Bands.Select(GetMeter).ToArray(); } }

        private static BandViewModel[] CreateBands(int count)
        {
            // Range starts at 1, so band numbers run from 1 to count. These numbers end up in the
            // control names each band builds.
            return Enumerable.Range(1, count).Select(CreateBand).ToArray();
        }

        public virtual void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.Extend("Control.").BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Gain, "PostGainFader" },
                { GainLabel, "FaderLabel" },
            });
            assignerScope.Load(Bands.AsEnumerable());
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    Gain = null;
                    GainLabel = null;
                    Bands = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Only AutoGain8 and AutoGain12 have their own counts. Every other type, including
        /// AutoGain4, falls back to 4 bands.
        /// </summary>
        private int GetBandCount(EffectsRackType effectType)
        {
            switch (effectType)
            {
                case EffectsRackType.AutoGain8: return 8;
                case EffectsRackType.AutoGain12: return 12;
                default: return 4;
            }
        }

        private static MeterViewModel GetMeter(BandViewModel band)
        {
            return band.Meter;
        }

        private static BandViewModel CreateBand(int number)
        {
            return new BandViewModel(number);
        }
    }
}
