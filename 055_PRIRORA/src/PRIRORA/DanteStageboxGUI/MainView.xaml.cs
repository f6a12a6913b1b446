/*
 * Main view: at construction it registers a "GUInterface" level with the shared interpreter,
 * publishes itself through a static property, and forwards the focus view's input-tab event to the
 * network overview. On each selection change, FocusedDataContext becomes the newly selected device
 * view model, or null. Before the new device is remembered, the previously selected device has its
 * input and output channel selections cleared.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.CmdInterp;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UtilsLib;
using PRIRORA.WpfCustomControls;
using PRIRORA.WpfCustomControls.Utils;

namespace PRIRORA.DanteStageboxGUI
{
  /// <summary>
  /// Interaction logic for MainView.xaml
  /// </summary>
  public partial class MainView : FocusedContextControl
  {
    private DanteDeviceViewModel selectedDevice;

    public MainView()
      {
          
      InitializeComponent ();
      Singleton<Interp>.Instance.FindOrAddLevel ( "GUInterface", "GUI Diagnostics" );
      
      // Each new MainView overwrites this, so the property refers to the most recently constructed
      // one.
      MainViewInstance = this;

      focusView.nameToken.InputTabSelected += StageBoxFocusView_OnInputTabSelected;
    }

    public static MainView MainViewInstance { get; set; }

    private void Selector_OnSelectionChanged( object sender, SelectionChangedEventArgs e )
    {
      var addedItems = e.AddedItems;

      // A deselection clears the focus context but keeps selectedDevice, so its channel selections
      // are still cleared when the next device is picked.
      if (addedItems.Count == 0)
      {
        FocusedDataContext = null;
        return;
      }

      var selectedItem = addedItems[0];

      if (selectedItem is DanteDeviceViewModel)
      {
        FocusedDataContext = selectedItem;

        // IHasChannels is tested first, so the Rensavia branch runs only for a device that does
        // not implement IHasChannels.
        if (selectedDevice != null && selectedDevice.HasChannels)
        {
          if (selectedDevice is IHasChannels currentObjectWithChannels)
          {
            currentObjectWithChannels.Channels.SelectedInputChannel = null;
            currentObjectWithChannels.Channels.SelectedOutputChannel = null;
          }
          else if (selectedDevice is IHasRensaviaChannels currentObjectWithRensaviaChannels)
          {
            currentObjectWithRensaviaChannels.RensaviaChannels.SelectedInputChannel = null;
            currentObjectWithRensaviaChannels.RensaviaChannels.SelectedOutputChannel = null;
          }
        }

        selectedDevice = (DanteDeviceViewModel) selectedItem;
      }
      else
      {
        FocusedDataContext = null;
        selectedDevice = null;
      }
    }

    private void StageBoxFocusView_OnInputTabSelected( object sender, RoutedEventArgs e )
    {
      // The event args are cast to BoolRoutedEventArgs, and their BoolParameter decides whether
      // the stage box overview allows channel selection.
      networkView.stageBoxesOverView.IsStageBoxSummaryChannelSelectionAllowed = ((BoolRoutedEventArgs) e).BoolParameter;
    }
  }
}
