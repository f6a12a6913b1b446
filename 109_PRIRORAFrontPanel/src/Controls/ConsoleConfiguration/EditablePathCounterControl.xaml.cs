/*
 * Code-behind for a user control that declares two dependency properties for XAML to bind: a
 * counter type, which defaults to the default value of ConsoleConfigurationUtils.CounterType, and
 * a MaxPathsReached flag, which defaults to false. It has no logic beyond loading its markup.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ViewModel.ConsoleConfig;

namespace PRIRORA.FrontPanel.Controls.ConsoleConfiguration
{
    /// <summary>
    /// Interaction logic for EditablePathCounterControl.xaml
    /// </summary>
    public partial class EditablePathCounterControl : UserControl
    {
        public static readonly DependencyProperty CounterTypeProperty = DependencyProperty.Register("CounterType", typeof(ConsoleConfigurationUtils.CounterType), typeof(EditablePathCounterControl), new UIPropertyMetadata(default(ConsoleConfigurationUtils.CounterType)));
        public static readonly DependencyProperty MaxPathsReachedProperty = DependencyProperty.Register("MaxPathsReached", typeof(bool), typeof(EditablePathCounterControl), new PropertyMetadata(false));

        public EditablePathCounterControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// CLR wrapper over CounterTypeProperty. XAML bindings read and write the dependency
        /// property directly, so extra code in this getter or setter would be bypassed by them.
        /// </summary>
        public ConsoleConfigurationUtils.CounterType CounterType
        {
            get { return (ConsoleConfigurationUtils.CounterType)GetValue(CounterTypeProperty); }
            set { SetValue(CounterTypeProperty, value); }
        }

        public bool MaxPathsReached
        {
            get { return (bool)GetValue(MaxPathsReachedProperty); }
            set { SetValue(MaxPathsReachedProperty, value); }
        }
    }
}
