using PRIRORA.MeterSlotsLib;

namespace PRIRORA.LiveTabletBridge.MVVM.MeterLevelVms {
  /// <summary>
  /// A model for driving a signal level meter that reports range limited
  /// levels as meter fills in the configured display type.
  /// </summary>
  public class TabletMeteredSignalFillLevelVm : TabletMeteredSignaldBLevel {
    public TabletMeteredSignalFillLevelVm()  {
      // Range limits are set on in the constructor, before any update, so the base class always
      // clamps before converting to dB.
      m_withRangeLimits = true;
    }

    public override double[] GetMeterLevelsAsDoubleArray() {
      double[] levels = base.GetMeterLevelsAsDoubleArray();

      if (levels != null) {
        for (int i = 0; i < levels.Length; ++i) {
          // Each dB value from the base class is turned in place into a fill for the configured
          // display type.
          levels[i] = MeterTableScale.GetMeterFill(levels[i], m_displayType);
        }  
      }
  
      return levels;
    }
  }
}
