/*
 * Click handlers for the recorder settings view, each taking the view model from the clicked
 * button's DataContext and forwarding the click to one of its channel-block or route methods. A
 * handler does nothing when the sender is not a PriroraButton or its DataContext is not a
 * RecorderSettingsViewModel.
 */
namespace PRIRORA.FrontPanel.IOSetup.Details
{
  using System.Windows;
  using PRIRORA.ViewModel.IO.Device;
  using PRIRORA.WpfCustomControls;
  //
  //Interaction logic for RecorderSettingsView.xaml
  //
  public partial class RecorderSettingsView
  {
    /// <summary>
    /// RecorderSettingsView ctor
    /// </summary>
    public RecorderSettingsView()
    {
      this.InitializeComponent();
    }
    private void ChannelBlockButton_OnClick( object sender , RoutedEventArgs e )
    {
      // All handlers cast the sender to PriroraButton; the XAML wires HoldButton instances, so this
      // relies on HoldButton being an PriroraButton, otherwise every handler silently does nothing.
      RecorderSettingsViewModel RecViewModel = ( sender as PriroraButton )?.DataContext as RecorderSettingsViewModel;
      // CommandParameter must be a string holding the block id; a parameter of any other type
      // becomes null here and the click is ignored.
      string Param = ( sender as PriroraButton )?.CommandParameter as string;
      short ChannelBlockId;
      // Text that does not parse as a short, such as "40000" (above 32767) or "A", ends the
      // handler without calling the view model.
      if ( ( RecViewModel == null ) ||
         ( Param == null ) ||
         !short.TryParse( Param , out ChannelBlockId ) )
      {
        return;
      }
      RecViewModel.SetChannelBlockId( ChannelBlockId );
    }
    private void ClearChannelBlockButton_OnClick( object sender , RoutedEventArgs e )
    {
      RecorderSettingsViewModel RecViewModel = ( sender as PriroraButton )?.DataContext as RecorderSettingsViewModel;
      // Unlike the set handler, clearing reads no CommandParameter.
      RecViewModel?.ClearChannelBlockId();
    }
    private void ChannelBlockMakeAllButton_OnClick( object sender , RoutedEventArgs e )
    {
      RecorderSettingsViewModel RecViewModel = ( sender as PriroraButton )?.DataContext as RecorderSettingsViewModel;
      RecViewModel?.MakeAllRoutes();
    }
    private void ChannelBlockClearDestButton_OnClick( object sender , RoutedEventArgs e )
    {
      RecorderSettingsViewModel RecViewModel = ( sender as PriroraButton )?.DataContext as RecorderSettingsViewModel;
      RecViewModel?.ClearDestRoutes();
    }
    private void ChannelBlockClearAllButton_OnClick( object sender , RoutedEventArgs e )
    {
      RecorderSettingsViewModel RecViewModel = ( sender as PriroraButton )?.DataContext as RecorderSettingsViewModel;
      RecViewModel?.ClearAllRoutes();
    }
  }
}
