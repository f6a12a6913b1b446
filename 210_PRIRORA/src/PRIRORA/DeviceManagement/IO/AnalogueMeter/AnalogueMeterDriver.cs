/*
 * Adapts generic meter driver calls to an AnalogueMeter by mapping levels onto the 0 to 220 needle
 * scale, and exposes the dB range given at construction.
 */
using System.Diagnostics;

namespace PRIRORA.DeviceManagement.IO.AnalogueMeter
{
  public class AnalogueMeterDriver : TileMeterDriver, IHasMeterRangeInfo
  {
    readonly AnalogueMeter meter;
    readonly double minMeterdB;
    readonly double maxMeterdB;
    readonly double initialMeterdB;

    public AnalogueMeterDriver(AnalogueMeter analogueMeter, double minMeterdB, double maxMeterdB, double initialMeterdB)
    {
      meter = analogueMeter;
      this.minMeterdB = minMeterdB;
      this.maxMeterdB = maxMeterdB;
      this.initialMeterdB = initialMeterdB;
    }

    public double MinMeterdB { get { return minMeterdB; } }
    public double MaxMeterdB { get { return maxMeterdB; } }
    public double InitialMeterdB { get { return initialMeterdB; } }

    public override void TurnOff()
    {
      meter.MeterValue = 0;
    }

    override public void SendLevel(double level)
    {
      // Negates and scales by ten: a level of -6 gives 60; -30 gives 300, which is clamped to 220;
      // a positive level gives a negative value, which is clamped to 0. Both clamps are logged
      // verbosely.
      double normalisedLevel = (-1.0*level)*10.0;

      if (normalisedLevel > AnalogueMeter.MaxMeterValue)
      {
        normalisedLevel = AnalogueMeter.MaxMeterValue;
        TileMeterDriver.s_trace.TraceEvent(TraceEventType.Verbose,
          "SendLevel given invalid level {0}", level);
      }
      else if (normalisedLevel < 0)
      {
        normalisedLevel = 0;
        TileMeterDriver.s_trace.TraceEvent(TraceEventType.Verbose,
          "SendLevel given invalid level {0}", level);
      }

      meter.MeterValue = normalisedLevel;
    }

    override public void SendLevel(double level, double peakLevel, bool overload)
    {
      // Peak level and overload are ignored; only the level moves the needle.
      SendLevel(level);
    }

    public override void DisplayTestModeFraction(double fractionLit)
    {
      // A fraction of 0.5 puts the needle at 110 of 220.
      meter.MeterValue = fractionLit * AnalogueMeter.MaxMeterValue;
    }

    override public void ConfigureForUpdateMode(TileMeterUpdateMode mode)
    {
      // Only Sporadic mode turns on the meter's 40 ms timer resend; any other mode turns it off.
      meter.SetResendMeterValueFromTimer(mode == TileMeterUpdateMode.Sporadic);
    }

    public double MeterBrightnessFraction
    {
      get { return meter.MeterBrightnessFraction; }
      set { meter.MeterBrightnessFraction = value; }
    }
  }
}
