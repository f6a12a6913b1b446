/*
 * A WPF user control whose size and display mode are dependency properties, so XAML can set, bind
 * or style them. Callers can also pass two feature flags to UpdateDisplayMode, which translates
 * them into one of the three display modes.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.BrariTor.CompoundControls
{
    /// <summary>
    /// Interaction logic for CompGateControl.xaml
    /// </summary>
    public partial class CompGateControl : UserControl
    {
        public enum CompGateDisplayMode
        {
            Comp,
            Gate,
            CompGate
        }

        public CompGateControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If no value is set, ControlSize is SS.
        /// </summary>
        public static readonly DependencyProperty ControlSizeProperty =
            DependencyProperty.Register("ControlSize", typeof(CtrlSize), typeof(CompGateControl), new PropertyMetadata(CtrlSize.SS));

        /// <summary>
        /// If no value is set, the control shows both parts (CompGate).
        /// </summary>
        public static readonly DependencyProperty DisplayModeProperty =
            DependencyProperty.Register("DisplayMode", typeof(CompGateDisplayMode), typeof(CompGateControl), new PropertyMetadata(CompGateDisplayMode.CompGate));

        public CtrlSize ControlSize
        {
            get { return (CtrlSize) GetValue(ControlSizeProperty); }
            set { SetValue(ControlSizeProperty, value); }
        }

        public CompGateDisplayMode DisplayMode
        {
            get { return (CompGateDisplayMode) GetValue(DisplayModeProperty); }
            set { SetValue(DisplayModeProperty, value); }
        }

        /// <summary>
        /// If both flags are false, none of the three checks matches and DisplayMode keeps whatever
        /// value it had before.
        /// </summary>
        public void UpdateDisplayMode(bool comp, bool gate)
        {
            if (comp && gate) DisplayMode = CompGateDisplayMode.CompGate;
            if (comp && !gate) DisplayMode = CompGateDisplayMode.Comp;
            if (!comp && gate) DisplayMode = CompGateDisplayMode.Gate;
        }

        public enum CtrlSize
        {
            SS,
            MM
        }
    }
}
