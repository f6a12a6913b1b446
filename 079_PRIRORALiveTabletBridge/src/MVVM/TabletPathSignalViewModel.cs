/*
 * Reduces a meter view model's first meter bar to two bindable flags, HasSignal and IsClipping.
 * The constructor sets the signal level to the small signal display type and copies the current
 * bars into a cache. It then resets the level, points its MeterInfo at the first cached bar and
 * computes the flags once. UpdateAllMeterDisplayComponents can be called again at any time to
 * recompute them from the live bars.
 */
using System.Collections.Generic;
using PRIRORA.MeterSlotsLib;
using PRIRORA.DisplayUtils;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.LiveTabletBridge.MVVM
{
    public class TabletPathSignalViewModel : MeterViewModel
    {
        /// <summary>
        /// Start level handed to the MeteredSignalLevel, which is also reset in the constructor.
        /// </summary>
        public const double InitDisplayDbVal = -61.0;

        private bool m_isClipping;

        private bool m_hasSignal;

        public bool IsClipping
        {
            get { return m_isClipping; }
            set
            {
                if (m_isClipping == value) return;
                m_isClipping = value;
                OnPropertyChanged();
            }
        }

        public bool HasSignal
        {
            get { return m_hasSignal; }
            set
            {
                if (m_hasSignal == value) return;
                m_hasSignal = value;
                OnPropertyChanged();
            }
        }

        private readonly MeteredSignalLevel m_meteredSignalLevel = new MeteredSignalLevel(InitDisplayDbVal);

        private readonly List<MeterFormatConverter.SingleMeterBarInfo> m_singleMeterBarsCache =
            new List<MeterFormatConverter.SingleMeterBarInfo>();

        public TabletPathSignalViewModel()
        {
            m_meteredSignalLevel.SetMeterDisplayType(MeterDisplayType.SignalSmall);

            // The cache is filled only here, so later changes to SingleMeterBars do not reach
            // MeterInfo unless it is refilled.
            m_singleMeterBarsCache.Clear();
            if (SingleMeterBars != null)
            {
                m_singleMeterBarsCache.AddRange(SingleMeterBars);
            }
            m_meteredSignalLevel.Reset();
            this.UpdateMeterInfoCache();
            UpdateAllMeterDisplayComponents();
        }

        private void UpdateMeterInfoCache()
        {
            var meterIndex = 0;
            // The index is fixed at 0, so MeterInfo is the first bar, or null when there are no
            // bars.
            m_meteredSignalLevel.MeterInfo = (meterIndex >= 0 && meterIndex < m_singleMeterBarsCache.Count)
                ? m_singleMeterBarsCache[meterIndex]
                : null;
        }

        public void UpdateAllMeterDisplayComponents()
        {
            var isClipping = false;
            var hasSignal = false;
            if (SingleMeterBars != null && SingleMeterBars.Count > 0)
            {
                // Scans entries of the first bar only, up to MaxDisplayBars or the entry count,
                // whichever is smaller.
                for (int i = 0; i < MaxDisplayBars && i < SingleMeterBars[0].MeterEntries.Count; ++i)
                {
                    var meterRawValue = MeterSlots.GetRawMeterValue(SingleMeterBars[0].MeterEntries[i]);
                    // A NaN reading counts as no signal; any positive raw value sets HasSignal.
                    if (!double.IsNaN(meterRawValue) && meterRawValue > 0.0)
                    {
                        hasSignal = true;
                    }
                    isClipping |= MeterSlots.GetMeterOverload(SingleMeterBars[0].MeterEntries[i]);
                }
            }

            // The flags are set once after the scan, so each raises at most one change per call.
            HasSignal = hasSignal;
            IsClipping = isClipping;
        }
    }
}
