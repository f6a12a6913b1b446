using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for InsertBoxMini.xaml
    /// </summary>
    public partial class InsertBoxMini : UserControl
    {
        public InsertBoxMini()
        {
            // Creates the controls declared in the XAML of the compact variant.
            InitializeComponent();
        }
    }
}
