using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.DeviceManagement
{
  /// <summary>
  /// Common base of the tile meter drivers: a meter control hands levels, test-mode fractions and
  /// its update mode to the driver, which puts them on the tile's meter hardware.
  /// </summary>
  public abstract class TileMeterDriver
  {
    /// <summary>
    /// How the meter's values reach the tile: Auto and Manual send on change, Sporadic also
    /// resends the last value from a timer.
    /// </summary>
    public enum TileMeterUpdateMode
    {
      Auto,
      Manual,
      Sporadic
    }

    protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("TileMeterDriver", true);

    public abstract void TurnOff();

    public abstract void SendLevel(double level);

    public abstract void SendLevel(double level, double peakLevel, bool overload);

    public abstract void DisplayTestModeFraction(double fractionLit);

    /// <summary>
    /// Drivers whose meters need no resending ignore the mode.
    /// </summary>
    public virtual void ConfigureForUpdateMode(TileMeterUpdateMode mode) { }

    /// <summary>
    /// Sets a colour for the meter in test mode; ignored by default.
    /// </summary>
    public virtual void DisplayTestColour(LedColourType colour) { }
  }
}
