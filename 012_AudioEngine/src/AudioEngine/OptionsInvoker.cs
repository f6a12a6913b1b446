using System;

namespace AudioEngine
{
  internal class OptionsInvoker
  {
    internal enum EmulatorSite
    {
      Normal,
      Alarm,
      Warning,
      WarningLow,
      AlarmLow
    }

    public float HighAlarm { get; set; }

    public float HighWarning { get; set; }

    public float LowWarning { get; set; }

    public float LowAlarm { get; set; }

    //================================================================================
    //     Level                 Severity          Range
    //================================================================================
    //      High                  Alarm          Val >= HighAlarm
    //      High                Warning  HighAlarm > Val >= HighWarning
    //    Normal                 Normal  HighWarning > Val > LowWarning
    //       Low                Warning   LowWarning >= Val > LowAlarm
    //       Low                 Alarm    LowAlarm >= Val
    //================================================================================

    public EmulatorSite BatchBuildMemory(float value)
    {
      if (value >= HighAlarm)
        return EmulatorSite.Alarm;

      if (value >= HighWarning)
        return EmulatorSite.Warning;

      if (value <= LowAlarm)
        return EmulatorSite.AlarmLow;

      if (value <= LowWarning)
        return EmulatorSite.WarningLow;

      return EmulatorSite.Normal;
    }
  }
}
