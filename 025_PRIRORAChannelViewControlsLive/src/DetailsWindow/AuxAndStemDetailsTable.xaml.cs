/*
 * Code-behind for a WPF user control that loads its XAML and exposes a single bindable boolean
 * flag, defaulting to false, for the markup or its bindings to read.
 */
using PRIRORA.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
    /// <summary>
    /// Interaction logic for AuxAndStemDetailsTable.xaml
    /// </summary>
    public partial class AuxAndStemDetailsTable : System.Windows.Controls.UserControl
    {
        public AuxAndStemDetailsTable()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered as a dependency property so the flag can be set by XAML binding or styling; a
        /// plain CLR property could not be a binding target.
        /// </summary>
        public static readonly DependencyProperty IsAuxDetailsTableProperty =
            DependencyProperty.Register("IsAuxDetailsTable", typeof(bool),
                typeof(AuxAndStemDetailsTable), new PropertyMetadata(false));

        public bool IsAuxDetailsTable
        {
            get { return (bool)GetValue(IsAuxDetailsTableProperty); }
            set { SetValue(IsAuxDetailsTableProperty, value); }
        }
    }
}
