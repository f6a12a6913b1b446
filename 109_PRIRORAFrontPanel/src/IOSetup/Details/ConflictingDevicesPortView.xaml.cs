/*
 * A DeviceView-derived port view that can receive a conflicting DeviceSettings value through a
 * bindable property. Its accept and reject buttons pass this view's device to the conflict
 * resolver of a DeviceBulkIOPortViewModel data context.
 */
using System.Windows;

using PRIRORA.NetworkTypes.IODevice;

using PRIRORA.ViewModel.IO;

using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
   public partial class ConflictingDevicesPortView : DeviceView
   {
      /// <summary>
      /// Defaults to null until the value is set or bound.
      /// </summary>
      public static readonly DependencyProperty ConflictingSettingsProperty = DependencyProperty.Register(
         nameof(ConflictingSettings),
         typeof(DeviceSettings),
         typeof(ConflictingDevicesPortView),
         new PropertyMetadata(null));

      public ConflictingDevicesPortView()
      {
         InitializeComponent();
      }

      public DeviceSettings ConflictingSettings
      {
         get
         {
            return (DeviceSettings)GetValue(ConflictingSettingsProperty);
         }

         set
         {
            SetValue(ConflictingSettingsProperty, value);
         }
      }

      private DeviceBulkIOPortViewModel ViewModel => DataContext as DeviceBulkIOPortViewModel;

      private void AcceptButton_Click(object sender, RoutedEventArgs e)
      {
         // DeviceNumber is turned into a zero-based index, so device 1 maps to index 0. If the
         // data context is not a DeviceBulkIOPortViewModel, the click does nothing.
         ViewModel?.Devices.ResolveConflicts.AcceptConflictingDevice(DeviceNumber - 1);
      }

      private void RejectButton_Click(object sender, RoutedEventArgs e)
      {
         ViewModel?.Devices.ResolveConflicts.RejectConflictingDevice(DeviceNumber - 1);
      }
   }
}
