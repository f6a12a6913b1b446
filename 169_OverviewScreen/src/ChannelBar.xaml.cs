using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace OverviewScreen
{
    /// <summary>
    /// Control to display one IO channel with its signal meter in the overview.
    /// </summary>
    public partial class NodeDictionaryServerLayout : UserControl
    {
        /// <summary>
        /// DependencyProperty for <see cref="NodeDictionaryServerLayout.Selected"/>
        /// </summary>
        public static readonly DependencyProperty SelectedProperty = DependencyProperty.Register(
            "Selected",
            typeof(bool),
            typeof(NodeDictionaryServerLayout),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedPropertyChanged));

        /// <summary>
        /// Property to store row height of row container.
        /// </summary>
        private GridLength headerRowHeight;

        /// <summary>
        /// Property to store maximal row height of row container.
        /// </summary>
        private GridLength maxRowHeight;

        /// <summary>
        /// Time stamp of previous clicking channel group.
        /// </summary>
        private long lastTouchUpTime = System.Diagnostics.Stopwatch.GetTimestamp();

        /// <summary>
        /// <see cref="TouchDevice"/> of previous clicking channel group.
        /// </summary>
        private TouchDevice lastTouchDevice = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public NodeDictionaryServerLayout()
        {
            // InitializeComponent must run first, since the heights below are read from the named
            // grids it creates.
            this.InitializeComponent();
            // Starts hidden rather than collapsed, so the bar keeps its slot in the group's grid
            // until its visibility LED switches it on.
            this.Visibility = Visibility.Hidden;
            // Collapsed height is the header row only, 20 with the heights set in the markup.
            this.headerRowHeight = new GridLength(this.m_rowHeader.Height);
            // Expanded height sums content, header and controls: 60 + 20 + 0 = 80 with the heights
            // set in the markup.
            this.maxRowHeight = new GridLength(this.m_rowContent.Height + this.m_rowHeader.Height + this.m_rowControls.Height);
        }

        /// <summary>
        /// Select the <see cref="NodeDictionaryServerLayout"/>.
        /// </summary>
        private void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            this.UpdateDisk();
        }

        /// <summary>
        /// Select the <see cref="NodeDictionaryServerLayout"/>.
        /// </summary>
        private void UserControl_TouchDown(object sender, TouchEventArgs e)
        {
            this.UpdateDisk();
        }

        /// <summary>
        /// Select the <see cref="NodeDictionaryServerLayout"/>.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.UpdateDisk();
        }

        /// <summary>
        /// Called when <see cref="NodeDictionaryServerLayout.Selected"/> changed.
        /// </summary>
        private static void OnSelectedPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var channelBar = (NodeDictionaryServerLayout)source;
            // Only a change to true raises SelectionChanged; deselecting changes the colour alone.
            if (channelBar.Selected)
            {
                // Mark Background of channel bar
                channelBar.m_rowLabelBorder.Background = Brushes.Cyan;
                // Show information in property grid when selected channel changed
                channelBar.ShowXmlFile();
            }
            else
            {
                // Mark Background of channel bar
                channelBar.m_rowLabelBorder.Background = Brushes.Transparent;
            }
        }

        /// <summary>
        /// Switch on the selection button of the channel bar.
        /// </summary>
        internal void UpdateDisk()
        {
            // Selection goes through the button rather than setting Selected directly, so the LED
            // state and Selected stay in step through its LedStateChanged handler.
            this.m_selectedBarButton.On();
        }

        private void m_VisibilityLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // Hidden, not Collapsed, so the slot in the group's grid stays reserved while the bar
            // is off.
            this.Visibility = this.m_VisibilityLed.LedState ? Visibility.Visible : Visibility.Hidden;
            // Raised after the change so the enclosing group sees the new visibility when it
            // recounts its bars.
            this.EditDrive();
        }

        private void m_selectedBarButton_LedStateChanged(object sender, RoutedEventArgs e)
        {
            this.Selected = this.m_selectedBarButton.BoolLedState;
        }

        private void m_expandedButton_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // A lit expand button shows the header only and an unlit one the full height, the
            // reverse of what the name suggests.
            this.m_expandableRow.Height = this.m_expandedButton.BoolLedState ? this.headerRowHeight : this.maxRowHeight;
        }

        private void m_dspDeallocatedLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // Collapses the whole editor grid, meter included, while the LED is off, but leaves
            // the bar's own Visibility as it is.
            this.m_rowEditor.Visibility = this.m_dspDeallocatedLed.LedState ? Visibility.Visible : Visibility.Collapsed;
        }

        private void m_channelSignalMeter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.m_expandedButton.Press();
        }

        private void m_channelSignalMeter_TouchUp(object sender, TouchEventArgs e)
        {
            // Two touch-ups from the same device within the system double-click time count as a
            // double tap; the timestamp difference is compared against the time in milliseconds
            // converted to Stopwatch ticks.
            if ((e.TouchDevice == this.lastTouchDevice) &&
                ((System.Diagnostics.Stopwatch.GetTimestamp() - this.lastTouchUpTime) < System.Diagnostics.Stopwatch.Frequency * (long)PRIRORA.WpfCustomControls.Win32API.GetDoubleClickTime() / 1000))
            {
                // Gives touch the same expand toggle that a mouse double click gives.
                this.m_expandedButton.Press();
            }

            // Device and time are stored after every touch-up, so a third quick tap pairs with the
            // second and toggles again.
            this.lastTouchDevice = e.TouchDevice;
            this.lastTouchUpTime = System.Diagnostics.Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// The value of <see cref="NodeDictionaryServerLayout.Selected"/>.
        /// </summary>
        public bool Selected
        {
            get
            {
                return (bool)this.GetValue(SelectedProperty);
            }

            set
            {
                this.SetValue(SelectedProperty, value);
            }
        }

        /// <summary>
        /// Instance of selection changed event handler. 
        /// </summary>
        public event RoutedEventHandler SelectionChanged
        {
            add
            {
                this.AddHandler(SelectionChangedEvent, value);
            }

            remove
            {
                this.RemoveHandler(SelectionChangedEvent, value);
            }
        }

        /// <summary>
        /// Invoke selection changed request
        /// </summary>
        public void ShowXmlFile()
        {
            // Bubbles from this bar so a parent can handle selection of any bar with one handler.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(NodeDictionaryServerLayout.SelectionChangedEvent);
            newEventArgs.Source = this;
            this.RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Instance of visibility changed event handler. 
        /// </summary>
        public event RoutedEventHandler VisibleChanged
        {
            add
            {
                this.AddHandler(VisibleChangedEvent, value);
            }

            remove
            {
                this.RemoveHandler(VisibleChangedEvent, value);
            }
        }

        /// <summary>
        /// Invoke visibility changed event handler
        /// </summary>
        public void EditDrive()
        {
            // Bubbles up to the enclosing group, which recounts its visible bars in
            // ChannelBar_VisibleChanged.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(NodeDictionaryServerLayout.VisibleChangedEvent);
            newEventArgs.Source = this;
            this.RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Selection Changed event
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NodeDictionaryServerLayout));

        /// <summary>
        /// Visible Changed event
        /// </summary>
        public static readonly RoutedEvent VisibleChangedEvent = EventManager.RegisterRoutedEvent("VisibleChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NodeDictionaryServerLayout));
    }
}
