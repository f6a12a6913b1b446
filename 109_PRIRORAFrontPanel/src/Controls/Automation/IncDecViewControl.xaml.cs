/*
 * A user control whose ValueTextBox is bound two-way to a "Value" property. The binding updates
 * its source on every text change. The binding's StringFormat is copied from the control's
 * StringFormat when the binding is built, so each change to StringFormat rebuilds the binding.
 * ButtonStyle and LabelStyle only store styles for the markup to use.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.FrontPanel.Controls.Automation
{
    /// <summary>
    /// Interaction logic for IncDecViewControl.xaml
    /// </summary>
    public partial class IncDecViewControl : UserControl
    {
        public IncDecViewControl()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates ValueTextBox.
            SetupTextBoxBinding();
        }

        #region DependencyProperties
        public static readonly DependencyProperty ButtonStyleProperty =
            DependencyProperty.Register("ButtonStyle", typeof(System.Windows.Style), typeof(IncDecViewControl), new PropertyMetadata(null));

        public static readonly DependencyProperty LabelStyleProperty =
            DependencyProperty.Register("LabelStyle", typeof(System.Windows.Style), typeof(IncDecViewControl), new PropertyMetadata(null));

        /// <summary>
        /// The default "{0}" shows the value as is. The change callback rebuilds the text box
        /// binding so the new format takes effect.
        /// </summary>
        public static readonly DependencyProperty StringFormatProperty =
            DependencyProperty.Register(
            "StringFormat",
            typeof(string),
            typeof(IncDecViewControl),
            new PropertyMetadata("{0}", (o, args) => { ((IncDecViewControl)o).OnStringFormatChanged(); }));

        /// <summary>
        /// The path "Value" has no explicit source, so it resolves against the text box's
        /// DataContext. StringFormat is copied now, and later edits to the property do not reach
        /// this binding.
        /// </summary>
        void SetupTextBoxBinding()
        {
            ValueTextBox.SetBinding(TextBox.TextProperty, new Binding("Value")
                            {
                                Mode = BindingMode.TwoWay,
                                StringFormat = StringFormat,
                                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                            });
        }

        public System.Windows.Style ButtonStyle
        {
            get { return (System.Windows.Style)GetValue(ButtonStyleProperty); }
            set { SetValue(ButtonStyleProperty, value); }
        }

        public System.Windows.Style LabelStyle
        {
            get { return (System.Windows.Style)GetValue(LabelStyleProperty); }
            set { SetValue(LabelStyleProperty, value); }
        }

        public string StringFormat
        {
            get { return (string)GetValue(StringFormatProperty); }
            set { SetValue(StringFormatProperty, value); }
        }

        /// <summary>
        /// SetBinding replaces the binding already on TextProperty, so repeated calls leave a
        /// single binding.
        /// </summary>
        void OnStringFormatChanged()
        {
            SetupTextBoxBinding();
        }
        #endregion
    }
}
