using PRIRORA.MeterSlotsLib;
using PRIRORA.DisplayUtils;
using System;

namespace PRIRORA.LiveTabletBridge.MVVM.MeterLevelVms {
  /// <summary>
  /// A model for driving a PhaseMeterLevel meter. 
  /// The display value is the raw meter value; values very close to zero are
  /// shown as zero.
  /// </summary>
  public class TabletPhaseMeterLevel : TabletMeterViewModel { 
    public const double InitDisplayVal = 0.0;
    /// <summary>
    /// Any value whose magnitude is below 0.005 is shown as zero. For example, -0.004 is shown as
    /// 0.0.
    /// </summary>
    const double MinSignalLevel = 0.005;
    private double m_sigLevel;

    /// <summary>
    /// Override for setting up things when we know the MeterEntry and FBase are set
    /// </summary>
    protected override void OnSingleMeterBarsChanged() {
      if (SingleMeterBars == null || SingleMeterBars.Count == 0)
        return;

      NumberOfBars = 1;
    }

    /// <summary>
    /// Called on the UI update when the DB has changed for the meter subscriptions
    /// </summary>
    /// <returns> A double value for the Phase level. </returns>
    public override double[] GetMeterLevelsAsDoubleArray() {
      if (SingleMeterBars == null) {
        return null;
      }

      // The array has a single slot when bars were set. With no bars set, NumberOfBars keeps
      // whatever value it had.
      double[] meterLevels = new double[NumberOfBars];

      if (SingleMeterBars != null && SingleMeterBars.Count > 0) {

        // The level is updated only for a bar with exactly one entry. Otherwise the value from the
        // previous call is returned again.
        if (SingleMeterBars[0] != null &&
            SingleMeterBars[0].MeterEntries.Count == 1) {

          double rawMeterValue = MeterSlots.GetRawMeterValue(
                                              SingleMeterBars[0].MeterEntries[0]);
          m_sigLevel = Double.IsNaN(rawMeterValue) ? 0.0 : rawMeterValue;

          if (Math.Abs(m_sigLevel) < MinSignalLevel) {
            m_sigLevel = 0.0;
          }
        }

        meterLevels[0] = m_sigLevel;
      }
      return meterLevels;
    }
  }
}
