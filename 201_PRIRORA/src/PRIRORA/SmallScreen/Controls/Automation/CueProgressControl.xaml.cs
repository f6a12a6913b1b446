/*
 * Exposes two dependency properties, TimeString and ProgressValue, for a cue's progress display,
 * so callers can bind to them or set them. The CLR properties only forward to GetValue and
 * SetValue. Bindings, styles and animations write the dependency properties directly, so logic
 * added to these wrappers would not run for them.
 */
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.SmallScreen.Controls.Automation
{
    /// <summary>
    /// Interaction logic for CueProgressControl.xaml
    /// </summary>
    public partial class CueProgressControl : UserControl
    {
        //====================================================================

        public static readonly DependencyProperty TimeStringProperty =
            DependencyProperty.Register("TimeString", typeof(string),
            typeof(CueProgressControl), new UIPropertyMetadata(null));

        //====================================================================

        public static readonly DependencyProperty ProgressValueProperty =
            DependencyProperty.Register("ProgressValue", typeof(double),
            typeof(CueProgressControl), new UIPropertyMetadata(null));

        //====================================================================

        public string TimeString
        {
            get
            {
                // Returns null while TimeString is unset, because that is the registered metadata
                // default.
                return ((string)this.GetValue(TimeStringProperty));
            }
            set
            {
                this.SetValue(TimeStringProperty, value);
            }
        }

        //====================================================================

        public double ProgressValue
        {
            get
            {
                // Unboxes the stored value to double.
                return ((double)this.GetValue(ProgressValueProperty));
            }
            set
            {
                this.SetValue(ProgressValueProperty, value);
            }
        }

        //====================================================================

        public CueProgressControl()
        {
            InitializeComponent();
        }
    }
}
