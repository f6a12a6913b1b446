using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.DisplayUtils;
using System;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.LiveTabletBridge.MVVM.MeterLevelVms {
  /// <summary>
  /// A model for driving a signal level meter that reports its levels in dB.
  /// </summary>
  public class TabletMeteredSignaldBLevel : TabletMeterViewModel {

    // The meters default to display -61dB when no signal is present.
    public const double InitDisplayDbVal = -61.0;

    /// <summary>
    /// When set, raw values are clamped to the signal level range before dB conversion. Derived
    /// fill meters turn this on.
    /// </summary>
    protected bool      m_withRangeLimits;  
    MeteredSignalLevel  m_meteredSignalLevel = 
                          new MeteredSignalLevel(InitDisplayDbVal);
    MeteredDawControlSignalLevel m_dawMeteredSignalLevel = 
                                new MeteredDawControlSignalLevel(); 
    SignalFormat        m_signalFormat;

    /// <summary>
    /// Override for setting up things when we know the MeterEntry and FBase
    /// are set. We can determine the output format at this point, which will
    /// tell us which MeteredSignalLevel to use to get scaled db values.
    /// </summary>
    protected override void OnSingleMeterBarsChanged() {
      if (SingleMeterBars == null || SingleMeterBars.Count == 0)
        return;

      // There is one output value, whatever the number of bars, so only the first entry found is
      // kept.
      NumberOfBars = 1;

      // Get format and init corresponding MeteredSignalLevel object
      if (SingleMeterBars[0].MeterEntries.Count > 0) {
        // The signal format of the first entry decides which level model is refreshed, both now
        // and on every later update.
        m_signalFormat = MeterSlots.
                         GetSignalFormat(SingleMeterBars[0].MeterEntries[0]);
        if (m_signalFormat == SignalFormat.NumberOfLitSegments) {
          m_dawMeteredSignalLevel.MeterInfo = SingleMeterBars[0];
          m_dawMeteredSignalLevel.Refresh();

        } else {
          m_meteredSignalLevel.MeterInfo = SingleMeterBars[0];
          m_meteredSignalLevel.Refresh();
        }
      }
    }

    /// <summary>
    /// Called on the UI update when the DB has changed for the meter subscriptions.
    ///
    /// Converts the raw value of every meter entry to dB, optionally limited
    /// to the signal level range, and records whether any entry is
    /// overloaded. Entries without a valid level get the minimum scale level.
    /// </summary>
    public override double[] GetMeterLevelsAsDoubleArray() {
      if (SingleMeterBars == null ) {
        return null;
      }

      // Refresh current meter values and allocate return array
      if (m_signalFormat == SignalFormat.NumberOfLitSegments) {
        m_dawMeteredSignalLevel.Refresh();
      } else {
        m_meteredSignalLevel.Refresh();
      }
      // NumberOfBars is 1 once bars are set, so the array has one slot and the first entry's dB
      // value fills it. The clipping flag still covers every entry.
      double[] a_all_vals = new double[NumberOfBars];
      bool isClipping = false;

      if (SingleMeterBars != null && SingleMeterBars.Count > 0) {
        int i = 0;
        foreach (MeterFormatConverter.SingleMeterBarInfo
                                               singleMeterBarInfo in
                                               SingleMeterBars) {

          for (int j = 0; j < singleMeterBarInfo.MeterEntries.Count; ++j) {

            double rawMeterValue =
              MeterSlots.GetRawMeterValue(singleMeterBarInfo.MeterEntries[j]);
            // Overload is combined with OR over all entries, including those whose level is not
            // stored.
            isClipping |= MeterSlots.GetMeterOverload(singleMeterBarInfo.
                                                       MeterEntries[j]);
            double dBValue;

            if (Double.IsNaN(rawMeterValue) || rawMeterValue <= 0.0) {
              // A NaN or non-positive raw value shows as the minimum scale level instead of taking
              // the log of zero.
              dBValue = MinScaleLevelDBs;
            } else {
              if (m_withRangeLimits) {
                dBValue = 20.0 * Math.Log10( RangeLimitHelper.
                                             RangeLimit( rawMeterValue,
                                                          m_minSignalLevel,
                                                          m_maxSignalLevel ));
              } else {
                dBValue = 20.0 * Math.Log10(rawMeterValue);
              }
            }

            // Copy into the output arg
            if (i < a_all_vals.Length) {
              a_all_vals[i] = dBValue;
              ++i;
            }
          }
        }
      }

      // The clipping flag is written only after all entries have been scanned, so it is updated
      // once per call.
      IsClipping = isClipping;
      return a_all_vals;
    }

  }
}
