/*
 * Forwards trigger time button clicks to a TriggerTimeViewModel held as DataContext. Each handler
 * does nothing when the DataContext is of another type. The capture handler is the only one that
 * does more than a single call.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.FrontPanel.Data.Automation.CueDetails;
using PRIRORA.NetworkTypes;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls.Automation.CueDetails;

/// <summary>
/// Interaction logic for CueTriggerTimeControl.xaml
/// </summary>
public partial class CueTriggerTimeControl : UserControl
{
    public CueTriggerTimeControl()
    {
        InitializeComponent();
    }

    private void ApplyButton_OnClick(object sender, RoutedEventArgs e)
    {
        (DataContext as TriggerTimeViewModel)?.Apply();
    }

    private void ArmButton_OnClick(object sender, RoutedEventArgs e)
    {
        (DataContext as TriggerTimeViewModel)?.ToggleArm();
    }

    private void OneShotButton_OnClick(object sender, RoutedEventArgs e)
    {
        (DataContext as TriggerTimeViewModel)?.ToggleOneShot();
    }

    private void ClearTimeButton_OnClick(object sender, RoutedEventArgs e)
    {
        (DataContext as TriggerTimeViewModel)?.ClearTime();
    }

    /// <summary>
    /// Copies the hours, minutes, seconds and frames of the view model's current timecode into its
    /// editable fields. Nothing happens if there is no view model or no timecode value. The fields
    /// are set one by one, and Apply is not called here.
    /// </summary>
    private void CaptureButton_Click(object sender, RoutedEventArgs e)
    {
        TriggerTimeViewModel triggerTimeViewModel = DataContext as TriggerTimeViewModel;
        TimecodeLib.TimeFromTimecode timecodeValue = triggerTimeViewModel?.Timecode.TimecodeValue;
        if (timecodeValue != null)
        {
            triggerTimeViewModel.Hours.Value = timecodeValue.Hours;
            triggerTimeViewModel.Minutes.Value = timecodeValue.Minutes;
            triggerTimeViewModel.Seconds.Value = timecodeValue.Seconds;
            triggerTimeViewModel.Frames.Value = timecodeValue.Frames;
        }
    }
}
