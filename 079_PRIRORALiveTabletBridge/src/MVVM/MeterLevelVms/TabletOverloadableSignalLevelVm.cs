using System.Diagnostics;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.NetworkTypes.Enums.Displays;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;
using PRIRORA.DisplayUtils;

namespace PRIRORA.LiveTabletBridge.MVVM.MeterLevelVms {
  /// <summary>
  /// View model for drawing an OverLoadableSignalLevel meter 
  /// </summary>
  public class TabletOverloadableSignalLevelVm : TabletMeterViewModel { 
    public const double InitDisplayDbVal = -43.0;

    private long[] m_lastOverload6dBPerBar = new long[0];
    private bool[] m_overload6dBPerBar = new bool[0];

    private MeteredSignalLevel m_meteredSignalLevel = 
                      new MeteredSignalLevel(InitDisplayDbVal);

    public TabletOverloadableSignalLevelVm() {
      // At most six bars are displayed, and each bar takes four slots in the output.
      MaxDisplayBars = 6;
    }

    /// <summary>
    /// Override for setting up things when we know the MeterEntry and FBase are set
    /// </summary>
    protected override void OnSingleMeterBarsChanged() {
      if (SingleMeterBars == null || SingleMeterBars.Count == 0)
        return;

      NumberOfBars = SingleMeterBars.Count;

      m_meteredSignalLevel.MeterInfo = SingleMeterBars[0];
      m_meteredSignalLevel.Refresh();
    }

    /// <summary>
    /// Called on the UI update when the DB has changed for the meter
    /// subscriptions.
    ///
    /// For every meter bar four values are returned: the fill of the highest
    /// level, the fill of the highest peak, the clipping flag and the +6dB
    /// overload flag (1.0 when set, 0.0 otherwise).
    /// </summary>
    /// <returns>An array of double SignalLevels</returns>
    public override double[] GetMeterLevelsAsDoubleArray() {
      if (SingleMeterBars == null) {
        return null;
      }

      // Refresh current meter values and allocate return array
      m_meteredSignalLevel.Refresh();
      // The layout is four slots per bar: level fill, peak fill, clipping flag and +6dB overload
      // flag. For example, 2 bars give 8 slots.
      double[] a_all_vals = new double[NumberOfBars * 4];
      if (m_overload6dBPerBar.Length < NumberOfBars) {
        System.Array.Resize(ref m_overload6dBPerBar, NumberOfBars);
        System.Array.Resize(ref m_lastOverload6dBPerBar, NumberOfBars);
      }

      int i = 0;
      foreach (MeterFormatConverter.SingleMeterBarInfo
               singleMeterBarInfo in SingleMeterBars) {
        // Both maximums start at -43 dB, so a bar with no valid entries shows that floor.
        double maxLevel = InitDisplayDbVal;
        double maxPeak  = InitDisplayDbVal;
        bool   isClipping = false;

        // First calculate maximums across the metering entries for this display.
        foreach (MeterEntry meterData in singleMeterBarInfo.MeterEntries) {

          double[] valPair = MeterSlots.GetRawAndPeakMeterValue(meterData);
          double instDbVal;
          if (double.IsNaN(valPair[0]) || valPair[0] <= 0.0) {
            instDbVal = InitDisplayDbVal;
          } else {
            // Only the level is clamped to the signal range. The peak is converted without a
            // limit.
            instDbVal = 20.0 * System.Math.Log10(
                               RangeLimitHelper.
                               RangeLimit( valPair[0],
                                           m_minSignalLevel,
                                           m_maxSignalLevel));
          }

          double peakDbVal;
          if (double.IsNaN(valPair[1]) || valPair[1] <= 0.0) {
            peakDbVal = InitDisplayDbVal;
          } else {
            peakDbVal = 20.0 * System.Math.Log10(valPair[1]);
          }

          maxLevel = System.Math.Max(maxLevel, instDbVal);
          maxPeak  = System.Math.Max(maxPeak, peakDbVal);

          if (!isClipping) {
            isClipping = MeterSlots.GetMeterOverload(meterData);
          }
        }

        long currentTime = Stopwatch.GetTimestamp();
        // The overload starts at False and has to be Overloaded before it
        // holds for the global hold period.
        if (maxLevel >= 6.0) { // Overload
            m_overload6dBPerBar[i] = true;
            m_lastOverload6dBPerBar[i] = currentTime;
        } else if (m_overload6dBPerBar[i]) {
          // An infinite hold duration is treated as int.MaxValue seconds.
          double holdDuration = Singleton<MeterSettings>.
                                                 Instance.
                                                 OverloadHoldDuration;
          bool holdEternal = RealValueConstants.IsPseudoInfinity(holdDuration);

          // The hold is in seconds and is turned into Stopwatch ticks. For example, a 2 s hold at
          // 10,000,000 ticks per second clears the flag after 20,000,000 ticks.
          if (currentTime - m_lastOverload6dBPerBar[i] >
              Stopwatch.Frequency * ( holdEternal
                                      ? int.MaxValue
                                      : holdDuration)) {
              m_overload6dBPerBar[i] = false;
          }
        }

        double meterFill = MeterTableScale.
                           GetMeterFill(maxLevel, m_displayType);
        a_all_vals[i * 4] = meterFill;

        // Same for the peak bar
        double peakFill = MeterTableScale.
                          GetMeterFill(maxPeak, m_displayType);
        a_all_vals[i * 4 + 1] = peakFill;

        // Clipping and Overload 
        a_all_vals[i * 4 + 2] = isClipping ? 1.0 : 0.0;
        // Here i moves on to the next bar after its four slots have been written.
        a_all_vals[i * 4 + 3] = m_overload6dBPerBar[i++] ? 1.0 : 0.0;
      }

      return a_all_vals;
    }
  }
}
