using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.DisplayUtils;
using System;

namespace PRIRORA.LiveTabletBridge.MVVM.MeterLevelVms {
  /// <summary>
  /// A model for display of a bidirectional metered value. Displays of this
  /// type show a dB value like a signal level, but the fill can be positive
  /// or negative: levels below 0 dB give a negative fill.
  /// </summary>
  public class TabletBiDirectionalSignalLevel : TabletMeterViewModel {

    public const double InitDisplayDbVal = 0.0;

    /// <summary>
    /// Override for setting up things when we know the MeterEntry and FBase are set
    /// </summary>
    protected override void OnSingleMeterBarsChanged() {
      // An empty or missing bar list leaves NumberOfBars unchanged.
      if (SingleMeterBars == null || SingleMeterBars.Count == 0)
        return;

      NumberOfBars = SingleMeterBars.Count;
    }

    /// <summary>
    /// Called on the UI update when the DB has changed for the meter subscriptions.
    ///
    /// Converts the raw value of every meter entry to dB and then to a meter
    /// fill, negated for levels below 0 dB.
    /// </summary>
    /// <returns>
    /// An array of double SignalLevels
    /// </returns>
    public override double[] GetMeterLevelsAsDoubleArray() {
      if (SingleMeterBars == null || SingleMeterBars.Count == 0) {
        return null;
      }

      // The output length is the total entry count over all bars.
      int totalEntries = 0;
      foreach (MeterFormatConverter.SingleMeterBarInfo bar in SingleMeterBars) {
        totalEntries += bar.MeterEntries.Count;
      }
      double[] meterLevels = new double[totalEntries];

      if (SingleMeterBars != null && SingleMeterBars.Count > 0) {
        int i = 0;
        foreach (MeterFormatConverter.SingleMeterBarInfo singleMeterBarInfo in SingleMeterBars) {

          for (int j = 0; j < singleMeterBarInfo.MeterEntries.Count; ++j) {

            double rawMeterValue = MeterSlots.GetRawMeterValue(singleMeterBarInfo.MeterEntries[j]);
            double dBValue;

            // A NaN or non-positive raw value becomes 0 dB, which gives a positive fill rather
            // than a negative one.
            if (Double.IsNaN(rawMeterValue) || rawMeterValue <= 0.0) {
              dBValue = 0.0;
            } else {
              // For example, a raw value of 0.5 gives about -6.02 dB, and a raw value of 2.0 gives
              // about +6.02 dB.
              dBValue = (20.0 * Math.Log10(rawMeterValue));
            }

            double meterFill = MeterTableScale.GetMeterFill(dBValue, m_displayType);

            // The fill is looked up from the signed dB value and then negated below 0 dB, so the
            // bar grows downwards for negative levels.
            if (dBValue < 0) {
              meterFill = -meterFill;
            }

            // Copy into the output arg
            if (i < meterLevels.Length) {
              meterLevels[i] = meterFill;
              ++i;
            }
          }
        }
      }

      return meterLevels;
    }
  }
}
