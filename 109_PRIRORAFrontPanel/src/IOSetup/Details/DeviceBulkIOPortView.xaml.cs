using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.Details
{
  /// <summary>
  /// Interaction logic for DeviceBulkIOPortView.xaml
  /// </summary>
  public partial class DeviceBulkIOPortView : DeviceView
  {
    /// <summary>
    /// Builds the visual tree declared in the matching XAML file.
    /// </summary>
    public DeviceBulkIOPortView()
    {
      InitializeComponent();
    }
  }
}
