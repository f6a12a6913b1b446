/*
 * Drives a screen's hardware brightness from an assigner value. The constructor finds the screen,
 * falling back to the screen at index 1. It then sets the limits from the defaults, the screen
 * configuration and the screen's reported physical maximum. Prepare builds a mapping law from the
 * prepare args and the current limits. Each Display value or limit change goes through
 * RequestBrightnessChange, which stores the target in the timer's Tag and starts a 25 ms
 * background timer. The tick writes that value to the screen and stops the timer, so a quick
 * series of changes ends in one write of the latest value.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils.Laws;
using PRIRORA.NetworkTypes;
using PRIRORA.ScreenConfigurationLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
  public class ConfigAttribute : AssignerControl
  {
    private const UInt32 DefaultBrightness = 50;

    private UInt32 upperLimit = 160;

    private UInt32 lowerLimit = 11;

    private ILaw brightnessLaw;

    /// <summary>
    /// Starts equal to the default upper limit and is replaced by the screen's physical maximum
    /// when that can be read. It caps the upper limit.
    /// </summary>
    private readonly UInt32 maximumBrightness;

    private readonly String deviceName;

    private RealPrepareEventArgs prepareArgs;

    private Double currentValue;

    private UInt32 currentBrightness;

    private readonly DispatcherTimer brightnessTimer = new DispatcherTimer(DispatcherPriority.Background, Application.Current.Dispatcher);

    private static readonly TraceSource traceSource = new SeverityTraceSource("ScreenBrightnessAssignerControl", SourceLevels.Information, true, false);

    public ConfigAttribute(String name, AssignerRegularity regularity, Int32 regular, Int32 index, ScreenID screenId = ScreenID.Front)
      : base(name, regularity, regular, index)
    {
      ScreenSettings screen = Singleton<ScreenConfiguration>.Instance.GetScreenByID(screenId);
      if (screen == null)
      {
        traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find screen with ID {0} - choosing screen at index 1 instead.", screenId);
        screen = Singleton<ScreenConfiguration>.Instance.GetScreenByIndex(1);
      }
      this.brightnessTimer.Interval = TimeSpan.FromMilliseconds(25.0);
      this.brightnessTimer.Tick += this.OnBrightnessTimerTick;
      this.brightnessTimer.IsEnabled = false;
      // 50 * 3 + 10 = 160, used unless the screen configuration gives a non-zero upper limit.
      this.upperLimit = DefaultBrightness * 3 + 10;
      this.lowerLimit = 11U;
      this.maximumBrightness = this.upperLimit;
      if (screen == null)
      {
        traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find any screen.");
        return;
      }
      this.deviceName = screen.DeviceName;
      // A zero limit in the screen settings means the default is kept.
      if (screen.UpperBrightnessLimit != 0U)
      {
        this.upperLimit = screen.UpperBrightnessLimit;
      }
      if (screen.LowerBrightnessLimit != 0U)
      {
        this.lowerLimit = screen.LowerBrightnessLimit;
      }
      traceSource.TraceEvent(TraceEventType.Information, 0, "Screen {0} detected. Configuration Limits: min {1}, max {2}", screen.Name, this.lowerLimit, this.upperLimit);
      UInt32 brightness;
      UInt32 physicalMax;
      if (!Singleton<ScreenConfiguration>.Instance.GetScreenBrightnessLimitAndValue(this.deviceName, out brightness, out physicalMax))
      {
        traceSource.TraceEvent(TraceEventType.Warning, 0, "Unable to retrieve current and maximum brightness settings for screen {0}. Default to Current: {1} Max: {2}", screen.Name, this.currentBrightness, this.maximumBrightness);
        // If the read fails, currentBrightness stays 0, so any first request for a non-zero
        // brightness schedules a write.
        return;
      }
      traceSource.TraceEvent(TraceEventType.Information, 0, "Screen {0} initial brightness {1}, physical max {2}", screen.Name, brightness, physicalMax);
      this.currentBrightness = brightness;
      this.maximumBrightness = physicalMax;
      // Example: a configured upper limit of 160 with a physical maximum of 100 gives an upper
      // limit of 100.
      if (this.upperLimit > this.maximumBrightness)
      {
        traceSource.TraceEvent(TraceEventType.Warning, 0, "Upper brightness limit {1} was bigger than maximum screen brightness {2}", screen.Name, this.upperLimit, physicalMax);
        this.upperLimit = this.maximumBrightness;
      }
    }

    public UInt32 CheckRegistry
    {
      private get
      {
        return this.upperLimit;
      }
      set
      {
        // Clamps the value to at most maximumBrightness and then to at least the lower limit. With
        // a maximum of 100 and a lower limit of 11, setting 250 gives 100 and setting 5 gives 11.
        this.upperLimit = this.maximumBrightness < value ? this.maximumBrightness : value;
        this.upperLimit = this.lowerLimit > this.upperLimit ? this.lowerLimit : this.upperLimit;
        this.UpdateLaw();
        this.RequestBrightnessChange();
      }
    }

    public UInt32 BuildStore
    {
      private get
      {
        return this.lowerLimit;
      }
      set
      {
        // Capped only by the current upper limit, with no floor. With an upper limit of 160,
        // setting 200 gives 160.
        this.lowerLimit = this.upperLimit < value ? this.upperLimit : value;
        this.UpdateLaw();
        this.RequestBrightnessChange();
      }
    }

    public override void Prepare(PrepareEventArgs e)
    {
      RealPrepareEventArgs realPrepareEventArgs = e as RealPrepareEventArgs;
      if (realPrepareEventArgs != null)
      {
        // A clone is kept so the law can be rebuilt later whenever a limit setter runs.
        this.prepareArgs = (RealPrepareEventArgs) realPrepareEventArgs.Clone();
        this.UpdateLaw();
        return;
      }
      // Without real prepare args there is no law, and requests fall back to DefaultBrightness.
      this.brightnessLaw = null;
    }

    private void UpdateLaw()
    {
      this.brightnessLaw = LawBuilder.MakeMeALaw(this.prepareArgs, this.CheckRegistry, this.BuildStore, 0.25, false, null);
    }

    private void OnBrightnessTimerTick(Object sender, EventArgs e)
    {
      try
      {
        // The finally block pairs this call with ExitActivator even if SetScreenBrightness throws.
        // currentBrightness is updated only after a successful write.
        ToolbarEventArgsServerLayout.DisableWindow("ScreenBrightnessControl.RequestBrightnessChange");
        this.brightnessTimer.IsEnabled = false;
        UInt32 brightness = (UInt32) this.brightnessTimer.Tag;
        Singleton<ScreenConfiguration>.Instance.SetScreenBrightness(this.deviceName, brightness);
        this.currentBrightness = brightness;
      }
      finally
      {
        ToolbarEventArgsServerLayout.ExitActivator();
      }
    }

    public override void Display(ValueEventArgs e)
    {
      RealValueEventArgs realValueEventArgs = e as RealValueEventArgs;
      if (realValueEventArgs == null)
      {
        return;
      }
      this.currentValue = realValueEventArgs.RealValue;
      this.RequestBrightnessChange();
    }

    private void RequestBrightnessChange()
    {
      // A null device name means no screen was found, so nothing is written.
      if (this.deviceName == null)
      {
        return;
      }
      // Example: with no law the target is 50, raised to the lower limit when that is higher, for
      // instance to 60.
      UInt32 brightness = this.brightnessLaw != null ? (UInt32) this.brightnessLaw.FunctionToControl(this.currentValue) : DefaultBrightness;
      if (brightness < this.BuildStore)
      {
        brightness = this.BuildStore;
      }
      // Skips the write when the screen already has this brightness and no other write is pending.
      if (brightness != this.currentBrightness || this.brightnessTimer.IsEnabled)
      {
        this.brightnessTimer.Tag = brightness;
        this.brightnessTimer.Start();
      }
    }
  }
}
