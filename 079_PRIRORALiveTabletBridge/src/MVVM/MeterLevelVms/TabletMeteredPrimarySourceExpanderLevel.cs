using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.NetworkTypes.Enums.Displays;

namespace PRIRORA.LiveTabletBridge.MVVM.MeterLevelVms {
  /// <summary>
  /// A model for driving a metered expander gain meter. The metered value is
  /// read as a factor encoded dB value.
  /// </summary>
  public class TabletMeteredPrimarySourceExpanderLevel : TabletMeterViewModel {

    public const double InitDisplayDbVal = 0.0;

    MeteredValue m_meteredValue = new MeteredValue();

    /// <summary>
    /// Override for setting up things when we know the MeterEntry and FBase are set
    /// </summary>
    protected override void OnSingleMeterBarsChanged() {
      if (SingleMeterBars == null || SingleMeterBars.Count == 0)
        return;

      NumberOfBars = SingleMeterBars.Count;

      m_meteredValue.MeterInfo = SingleMeterBars[0];
      // The slot value is read as a factor encoded dB value. Reset clears the previous state
      // whenever the bars change.
      m_meteredValue.ConversionMethod = MeteredValue.
                                    SlotValueConversionMethod.LinearToDb;
      m_meteredValue.Reset();
    }

    /// <summary>
    /// Called on the UI tick when the DB has changed to update a metered expander level.
    /// </summary>
    /// <returns>An double array of Expander Level.</returns>
    public override double[] GetMeterLevelsAsDoubleArray() {
      if (SingleMeterBars == null ) {
        return null;
      }

      m_meteredValue.Refresh();
      double[] a_all_vals = new double[1];
      double meterFill = MeterTableScale.
                         GetMeterFill(m_meteredValue.Value,
                                      MeterDisplayType.PrimarySourceExpanderGainReduction);
      a_all_vals[0] = meterFill;
      return a_all_vals;
    }
  }
}
