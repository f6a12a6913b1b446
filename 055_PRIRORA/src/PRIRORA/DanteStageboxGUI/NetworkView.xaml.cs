/*
 * Drives the horizontal device list in the network overview. Once loaded, it finds the overview's
 * list box and scroll viewer in the visual tree, records which devices are neither hidden nor
 * filtered out, and selects the first of them. The left and right scroller buttons step the
 * selection through those visible indices. Each layout pass refreshes the scrollers' end stops and
 * raises FlashLeftArrow or FlashRightArrow when a device outside the viewport has an engaged
 * attention or a clipped signal. Hit testing is off while the on-screen keyboard is visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.VirtualKeyboard;
using PRIRORA.WpfCustomControls;
using Button = System.Windows.Controls.Button;

namespace PRIRORA.DanteStageboxGUI
{
    /// <summary>
    /// Interaction logic for NetworkView.xaml
    /// </summary>
    public partial class NetworkView
    {
        #region NetworkViewControl Properties

        /// <summary>
        /// Set in NetworkView_OnLayoutUpdated from AnyAlertLeftOfView; FlashRightArrow below
        /// mirrors it for the right side.
        /// </summary>
        public static readonly DependencyProperty FlashLeftArrowProperty = DependencyProperty.Register("FlashLeftArrow",
   typeof(bool),
   typeof(NetworkView),
   new PropertyMetadata( false));

        public bool FlashLeftArrow
        {
            get => (bool)GetValue(FlashLeftArrowProperty);
            set => SetValue(FlashLeftArrowProperty, value);
        }

        public static readonly DependencyProperty FlashRightArrowProperty = DependencyProperty.Register("FlashRightArrow",
    typeof(bool),
    typeof(NetworkView),
    new PropertyMetadata( false));
        public bool FlashRightArrow
        {
            get => (bool)GetValue(FlashRightArrowProperty);
            set => SetValue(FlashRightArrowProperty, value);
        }

        #endregion NetworkViewControl Properties

        #region Private fields

        /// <summary>
        /// Both stay null until NetworkView_OnLoaded finds them inside the stage box overview's
        /// template.
        /// </summary>
        private ScrollViewer listScrollViewer;
        private PriroraListBox deviceListBox;
        /// <summary>
        /// Scroll geometry cached on each layout pass and read by AnyAlertLeftOfView and
        /// AnyAlertRightOfView.
        /// </summary>
        private double extentWidth;
        private double horizontalOffset;
        private double viewportRightEdge;
        /// <summary>
        /// The last computed alert states, kept so the flash properties are rewritten only when one
        /// of them changes.
        /// </summary>
        private bool rightAlertShown;
        private bool leftAlertShown;
        private bool alertChanged;
        /// <summary>
        /// List positions of devices that are neither hidden nor filtered out, in list order.
        /// SelectFirstVisibleDevice rebuilds it, and it is null before the first build.
        /// </summary>
        private List<int> visibleIndices;
        private double lastNetViewWidthChange;

        #endregion Private fields

        #region Constructor

        public NetworkView()
    {
      InitializeComponent();

      deviceListBox    = null;
      listScrollViewer = null;

      KeyboardWindow.Instance.IsVisibleChanged += DisableInteractivity;
    }

        #endregion

        private void DisableInteractivity( object sender, DependencyPropertyChangedEventArgs e )
        {
            IsHitTestVisible = !KeyboardWindow.Instance.IsVisible;
        }

        /// <summary>
        /// The button's Name picks the direction, and the selection moves one step within
        /// visibleIndices, clamped at both ends. With visibleIndices [0,2,5] and item 2 selected,
        /// Left selects 0 and Right selects 5; with 5 selected, Right stays on 5.
        /// </summary>
        private void NavigateToNextDevice( Button currentButton )
        {
            if (deviceListBox == null || !deviceListBox.HasItems)
            {
                return;
            }

            if (visibleIndices == null || !visibleIndices.Any()) return;

            // If the selected item is not among the visible indices this is -1; Right then picks
            // visibleIndices[0], and Left picks the first visible device.
            var navigationIndex = visibleIndices.IndexOf( deviceListBox.SelectedIndex );

            // A button with any other name leaves this at 0, which selects list item 0.
            var nextFirstIndex = 0;

            if (currentButton.Name.Equals( "NetworkViewLeft" ))
            {
                nextFirstIndex = navigationIndex > 0 ? visibleIndices[ navigationIndex - 1 ] : visibleIndices.First();
            }
            else if (currentButton.Name.Equals( "NetworkViewRight" ))
            {
                nextFirstIndex = navigationIndex != visibleIndices.Count - 1
                                    ? visibleIndices[ navigationIndex + 1 ]
                                    : visibleIndices.Last();
            }

            deviceListBox.SelectedItem = deviceListBox.Items.GetItemAt( nextFirstIndex );
            deviceListBox.ScrollIntoView( deviceListBox.SelectedItem );
        }

        private void UpdateEndStops()
        {
            if (NetworkViewLeft != null && NetworkViewRight != null && deviceListBox != null && listScrollViewer != null)
            {
                // The left end stop is set only when the offset is exactly 0, and the right one
                // once the offset reaches ScrollableWidth.
                NetworkViewLeft.EndStopLeft   = listScrollViewer.HorizontalOffset.Equals( 0.0 );
                NetworkViewRight.EndStopRight = listScrollViewer.HorizontalOffset.CompareTo( listScrollViewer.ScrollableWidth ) >= 0;
            }
        }

        private void NetworkView_OnClick( object sender, RoutedEventArgs e )
        {
            var button = e.OriginalSource as Button;

            if (button == null)
            {
                return;
            }

            var isRightScroller = e.Source is ScrollerRightView;

            // Only clicks routed through one of the two scroller views navigate. The clicked
            // button's Name, not the scroller type, decides the direction.
            if (!( e.Source is ScrollerLeftView ) && !isRightScroller )
            {
                return;
            }

            NavigateToNextDevice( button );
        }

        private void NetworkView_OnLoaded( object sender, RoutedEventArgs e )
        {
            // If the overview's content is not a Grid, nothing is wired and deviceListBox stays
            // null.
            var mainStageBoxGrid = stageBoxesOverView.Content as Grid;

            if (mainStageBoxGrid == null)
            {
                return;
            }

            // An empty name takes the first PriroraListBox found in the overview's template.
            var foundStageBoxListBox = GuiNavigation.FindChild<PriroraListBox>( mainStageBoxGrid, "" );

            if (foundStageBoxListBox != null)
            {
                // Hooking CollectionChanged makes every change to the list's items rebuild
                // visibleIndices and reselect the first visible device.
                deviceListBox = foundStageBoxListBox;

                ( ( System.Collections.Specialized.INotifyCollectionChanged )deviceListBox.Items ).CollectionChanged += NetworkView_CollectionChanged;

                listScrollViewer = GuiNavigation.FindChild<ScrollViewer>( foundStageBoxListBox, "" );

                SelectFirstVisibleDevice();
            }
        }

        private void NetworkView_CollectionChanged( object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e )
        {
            SelectFirstVisibleDevice();
        }

        private void NetworkView_OnSelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // Do not mess with the selection if a device is selected in another list
            if (e.OriginalSource is PriroraListBox && !( ( (FrameworkElement)e.OriginalSource ).DataContext is DanteDevicesRegistryViewModel ))
            {
                return;
            }

            // If something is wrong with the visual tree, we can crash because of this
            if (deviceListBox == null)
            {
                return;
            }

            // The selected item is scrolled into view, and arrows that are Hidden are made visible
            // once the list has items.
            if (deviceListBox.HasItems)
            {
                deviceListBox.ScrollIntoView( deviceListBox.SelectedItem );

                if (NetworkViewLeft.Visibility.Equals( Visibility.Hidden ))
                {
                    NetworkViewLeft.Visibility = Visibility.Visible;
                }

                if (NetworkViewRight.Visibility.Equals( Visibility.Hidden ))
                {
                    NetworkViewRight.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Each layout pass updates the end stops, caches the scroll geometry, and recomputes the
        /// alert states on both sides.
        /// </summary>
        private void NetworkView_OnLayoutUpdated( object sender, EventArgs e )
        {
            if (deviceListBox != null)
            {
                UpdateEndStops();

                var scrollViewer = deviceListBox.GetScrollViewer();

                viewportRightEdge = scrollViewer.HorizontalOffset + scrollViewer.ViewportWidth;
                horizontalOffset  = scrollViewer.HorizontalOffset;
                extentWidth       = scrollViewer.ExtentWidth;

                alertChanged = false;

                if (AnyAlertLeftOfView( ) != leftAlertShown)
                {
                    leftAlertShown = AnyAlertLeftOfView( );
                    alertChanged   = true;
                }

                if (AnyAlertRightOfView( ) != rightAlertShown)
                {
                    rightAlertShown = AnyAlertRightOfView( );
                    alertChanged    = true;
                }

                if ( alertChanged )
                {
                    // Both flags drop to false before being recomputed, so a flag that stays true
                    // still changes to false and back.
                    FlashLeftArrow  = false;
                    FlashRightArrow = false;

                    FlashLeftArrow  = AnyAlertLeftOfView( );
                    FlashRightArrow = AnyAlertRightOfView( );
                }
            }
        }

        /// <summary>
        /// Items are checked from firstIndex up to but excluding endIndex, stopping early at the
        /// end of the list. Items that are not IHasChannels, or have no Channels, are skipped. An
        /// alert is an AnyAttentionEngaged or AnySignalClipped LED that is on.
        /// </summary>
        private bool AnyAlertInRange(int firstIndex, int endIndex)
        {
            for (var count = firstIndex; count < endIndex && this.deviceListBox.Items.Count > count; count++)
            {
                var item                      = this.deviceListBox.Items.GetItemAt( count );
                var deviceVm                  = item as IHasChannels;
                var inputOutputChannelsVm     = deviceVm?.Channels;
                var inputOutputAttentionsVm   = inputOutputChannelsVm as IHasChannelAttentions;
                var inputOutputSignalLevelsVm = inputOutputChannelsVm as IHasChannelSignalLevels;

                if (inputOutputChannelsVm == null) continue;
                
                if (( inputOutputAttentionsVm != null && inputOutputAttentionsVm.AnyAttentionEngaged.BoolLedState ) || 
                    ( inputOutputSignalLevelsVm != null && inputOutputSignalLevelsVm.AnySignalClipped.BoolLedState ))  
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The scroll offsets are rounded by Convert.ToInt32 (halves to even) and used directly as
        /// item indices. With offset 3, viewport 4 and extent 10, the left check covers items 0 to
        /// 2 and the right check covers items 7 to 9.
        /// </summary>
        private bool AnyAlertLeftOfView() => AnyAlertInRange( 0, Convert.ToInt32( horizontalOffset ) );
        
        private bool AnyAlertRightOfView() => AnyAlertInRange( Convert.ToInt32( viewportRightEdge ), Convert.ToInt32( extentWidth ) );

        private void NetworkViewScrollViewer_OnScrollChanged( object sender, ScrollChangedEventArgs e )
        {
            // React only to device lists own scrollviewers OnScrollChanged events
            if (e.OriginalSource is ScrollViewer originalEventSender && originalEventSender.DataContext is DanteDevicesRegistryViewModel)
            {
                // An event whose ViewportWidthChange equals the last recorded one returns early.
                // The field starts at 0, so events without a width change are ignored until a
                // width change has been recorded.
                if (e.ViewportWidthChange.Equals(LastNetViewWidthChange)) return;
                
                // When the last item is selected, it is scrolled back into view after the viewport
                // width changes.
                if (( deviceListBox.Items.Count - 1 ) == deviceListBox.SelectedIndex)
                {
                    deviceListBox.ScrollIntoView( deviceListBox.SelectedItem );
                }

                LastNetViewWidthChange = e.ViewportWidthChange;
            }
        }

        private double LastNetViewWidthChange 
        { 
            get => lastNetViewWidthChange;
            set => lastNetViewWidthChange = value;
        }

        /// <summary>
        /// An empty list leaves both visibleIndices and the selection untouched. Items that are not
        /// DanteDeviceViewModel are never counted as visible, and when no device is visible the
        /// selection is cleared.
        /// </summary>
        private void SelectFirstVisibleDevice()
        {
            if (deviceListBox.Items.Count > 0)
            {
                visibleIndices = new List<int>();

                for (var count = 0; count < deviceListBox.Items.Count; count++)
                {
                    var dpdc = deviceListBox.Items[ count ] as DanteDeviceViewModel;

                    if (dpdc != null && !dpdc.IsMarkedHiddenInMainView && !dpdc.IsFilteredOut)
                    {
                        visibleIndices.Add( count );
                    }
                }

                if (visibleIndices == null || !visibleIndices.Any())
                {
                    deviceListBox.SelectedItem = null;
                    return;
                }

                deviceListBox.SelectedItem = deviceListBox.Items.GetItemAt( visibleIndices.First() );
                deviceListBox.ScrollIntoView( deviceListBox.SelectedItem );
            }
        }
    }
}
