/*
 * Code-behind for a user control that exposes a counter type and a maximum-paths-reached flag as
 * dependency properties, so markup can bind or style on them; no code here reads either value, and
 * the constructor only loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.WpfCustomControls;
using PRIRORA.VirtualKeyboard;
using PRIRORA.ViewModel.ConsoleConfig;

namespace PRIRORA.ChannelView.Controls.Live.ConsoleConfiguration
{
    /// <summary>
    /// Interaction logic for EditablePathCounterControl.xaml
    /// </summary>
    public partial class EditablePathCounterControl : UserControl
    {
        /// <summary>
        /// The default comes from UIPropertyMetadata with the enum's default value, so the property
        /// reads that value until it is bound or set.
        /// </summary>
        public static readonly DependencyProperty CounterTypeProperty = DependencyProperty.Register(
            "CounterType",
            typeof (ConsoleConfigurationUtils.CounterType),
            typeof (EditablePathCounterControl), new UIPropertyMetadata(default(ConsoleConfigurationUtils.CounterType)));

        public ConsoleConfigurationUtils.CounterType CounterType
        {
            get { return (ConsoleConfigurationUtils.CounterType)GetValue(CounterTypeProperty); }
            set { SetValue(CounterTypeProperty, value);}
        }

        /// <summary>
        /// Starts as false; the wrapper below casts the boxed value back to bool.
        /// </summary>
        public static readonly DependencyProperty MaxPathsReachedProperty =
            DependencyProperty.Register("MaxPathsReached", typeof (bool), typeof (EditablePathCounterControl),
                new PropertyMetadata(false));
        

        public bool MaxPathsReached
        {
            get { return (bool)GetValue(MaxPathsReachedProperty); }
            set { SetValue(MaxPathsReachedProperty, value); }
        }
        
        public EditablePathCounterControl()
        {
            InitializeComponent();
        }
    }
}
