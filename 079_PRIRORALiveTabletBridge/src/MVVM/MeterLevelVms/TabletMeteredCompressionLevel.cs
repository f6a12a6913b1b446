using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.NetworkTypes.Enums.Displays;

namespace PRIRORA.LiveTabletBridge.MVVM.MeterLevelVms {
  /// <summary>
  /// A model for driving a metered compressor level meter in the configured
  /// display type.
  /// </summary>
  public class TabletMeteredCompressionLevel : TabletMeterViewModel {

    public const double InitDisplayDbVal = 0.0;

    MeteredCompressorLevel m_meteredCompressorLevel =
                new MeteredCompressorLevel(0.0, MeterDisplayType.CompressorSmall);
    /// <summary>
    /// Override for setting up things when we know the MeterEntry and FBase are set
    /// </summary>
    protected override void OnSingleMeterBarsChanged() {
      if (SingleMeterBars == null || SingleMeterBars.Count == 0)
        return;

      NumberOfBars = SingleMeterBars.Count;

      // The compressor level reads from the first bar only, although NumberOfBars counts all of
      // them.
      m_meteredCompressorLevel.MeterInfo = SingleMeterBars[0];
      m_meteredCompressorLevel.Refresh();
    }

    /// <summary>
    /// Called on the UI tick when the DB has changed to update a metered compressor level.
    /// </summary>
    /// <returns>An double array of Compressor Level.</returns>
    public override double[] GetMeterLevelsAsDoubleArray() {
      // An empty bar list still gives one value, taken from the last level the compressor model
      // refreshed.
      if (SingleMeterBars == null ) {
        return null;
      }

      m_meteredCompressorLevel.Refresh();
      // There is always exactly one value, whatever NumberOfBars is.
      double[] a_all_vals = new double[1];
      double meterFill = MeterTableScale.
                         GetMeterFill(m_meteredCompressorLevel.DecibelLevel,
                                      m_displayType);
      a_all_vals[0] = meterFill;
      return a_all_vals;
    }
  }
}
