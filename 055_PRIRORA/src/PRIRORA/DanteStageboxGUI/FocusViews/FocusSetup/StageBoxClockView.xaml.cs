/*
 * Keeps ConsoleSampleRate in step with the console sample rate reported through the assigner. On
 * load it captures the UI synchronization context, creates one AutoEventAssignerControl outside
 * design mode, subscribes to DisplayChanged and assigns the control by name to "SampleRate" on the
 * audio server. Each display change posts the new value back through the captured context. On
 * unload the handler is removed and the control is destroyed and dropped, so a later load builds a
 * fresh one.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DanteStageboxGUI.FocusViews.FocusSetup
{
  /// <summary>
  /// Interaction logic for StageBoxClockView.xaml
  /// </summary>
  [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
  public partial class StageBoxClockView : Border
  {
    #region Dependency Properties

    public static readonly DependencyProperty ConsoleSampleRateProperty = DependencyProperty.Register("ConsoleSampleRate", typeof(SampleRate), typeof(StageBoxClockView), new PropertyMetadata(SampleRate.Rate48000));

    public SampleRate ConsoleSampleRate
    {
      get => (SampleRate)GetValue(ConsoleSampleRateProperty); set => SetValue(ConsoleSampleRateProperty, value);
    }

    #endregion

    /// <summary>
    /// Stays null in design mode, without a system sample rate, and after unload.
    /// </summary>
    private AutoEventAssignerControl clockSpeedControl;
    /// <summary>
    /// Set in the Loaded handler; the DisplayChanged handler posts through it, so it must be
    /// captured before any display change arrives.
    /// </summary>
    private SynchronizationContext    synchronizationContext;

    #region Constructor 

    public StageBoxClockView()
    {
      InitializeComponent();
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Only EnumValueEventArgs&lt;SampleRate&gt; update the property; other value arguments are
    /// ignored. Post is asynchronous, so the property changes after this handler returns.
    /// </summary>
    private void ConsoleSampleRateControl_DisplayChanged(object sender, ValueEventArgs e)
    {
      switch(e)
      {
        case EnumValueEventArgs<SampleRate> sampleRateEventArgs:
          synchronizationContext.Post(obj => ConsoleSampleRate = sampleRateEventArgs.EnumValue, null);
          break;
      }
    }

    private void StageBoxClockView_OnLoaded(object sender, RoutedEventArgs e)
    {
      synchronizationContext = SynchronizationContext.Current;

      // Without a system sample rate no control is created and ConsoleSampleRate stays at its
      // default, Rate48000.
      if (Options.Options.HasSystemSampleRate)
      {
        // A new control is created only when none exists yet.
        if (!DesignerProperties.GetIsInDesignMode(this) && clockSpeedControl == null)
        {
          clockSpeedControl = new AutoEventAssignerControl("StageBoxClockView_ConsoleSampleRateControl", AssignerRegularity.PerAutomatic, 0, 0);
        }

        if (clockSpeedControl != null)
        {
          clockSpeedControl.DisplayChanged += ConsoleSampleRateControl_DisplayChanged;
          Assigner.TheAssigner.AssignByName(clockSpeedControl, "SampleRate", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
        }
      }
    }

    private void StageBoxClockView_OnUnloaded(object sender, RoutedEventArgs e)
    {
      if (clockSpeedControl != null)
      {
        clockSpeedControl.DisplayChanged -= ConsoleSampleRateControl_DisplayChanged;
        // The field is cleared next so that the next load creates and assigns a new control.
        clockSpeedControl.PrepareForDestroy();
        clockSpeedControl = null;
      }
    }

    #endregion
  }
}
