using PRIRORA.DeviceManagement.IO.Leds;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DeviceManagement.AssignerControls
{
  /// <summary>
  /// Encapsulates an assigner output (LED display) using <see cref="RgbLed" />
  /// elements for display.
  /// </summary>
  public class RgbLedAssignerControl : AssignerLib.AssignerControl
  {
    /// <summary>
    /// The control forwards everything to this handler; it is created once and owns the link to the
    /// RgbLed.
    /// </summary>
    private readonly RgbLedAssignerOutputHandler m_AssignerOutputHandler;

    /// <summary>
    /// Creates the specified name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="regularity">The regularity.</param>
    /// <param name="regular">The regular.</param>
    /// <param name="index">The index.</param>
    /// <param name="rgbLed">The <see cref="RgbLed" /> object backing this assigner.</param>
    /// <param name="flags">Flags controlling how the <see cref="RgbLed" /> interacts with
    /// the assigner.</param>
    public RgbLedAssignerControl(string name, AssignerRegularity regularity, int regular, int index, RgbLed rgbLed, RgbLedAssignerOutputHandler.Flags flags = RgbLedAssignerOutputHandler.Flags.None) : base(name, regularity, regular, index)
    {
      // Building the handler also attaches it to rgbLed and subscribes it to backlight colour
      // changes.
      m_AssignerOutputHandler = new RgbLedAssignerOutputHandler(rgbLed, flags);
    }

    #region IBadge
    /// <inheritdoc />
    public override void Prepare(PrepareEventArgs e)
    {
      // A prepare resets the LED to backlight or off and drops the cached value.
      m_AssignerOutputHandler.HandlePrepare(e);
    }

    /// <inheritdoc />
    public override void Display(ValueEventArgs e)
    {
      // Only LedValueEventArgs has any effect; other value types are ignored by the handler.
      m_AssignerOutputHandler.HandleDisplay(e);
    }
    #endregion
  }
}
