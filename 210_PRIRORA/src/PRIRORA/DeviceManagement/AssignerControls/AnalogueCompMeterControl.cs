/*
 * Drives an analogue meter through a comparison-meter control and owns a separate control for that
 * meter's backlight.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DeviceManagement.IO.AnalogueMeter;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DeviceManagement.AssignerControls
{
  /// <summary>
  /// Controls an analogue meter and its backlight.
  /// </summary>
  public class AnalogueCompMeterControl : CompMeterAssignerControl
  {
    readonly AnalogueMeterBacklightControl backlightControl;

    /// <summary>
    /// The same driver fills both driver arguments of the base; the backlight control takes this
    /// name with ".Backlight" appended and the same regularity, regular and index.
    /// </summary>
    public AnalogueCompMeterControl(string name, AssignerRegularity regularity, int regular, int index,
      AnalogueMeterDriver analogueMeterDriver)
      : base(name, regularity, regular, index, analogueMeterDriver, analogueMeterDriver)
    {
      backlightControl = new AnalogueMeterBacklightControl(name + ".Backlight", regularity, regular, index, analogueMeterDriver);
    }

    public AnalogueMeterBacklightControl BacklightControl
    {
      get { return backlightControl; }
    }
  }
}
