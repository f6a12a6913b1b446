using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for InsertBox.xaml
    /// </summary>
    public partial class InsertBox : UserControl
    {
        public InsertBox()
        {
            // Creates the controls declared in the XAML.
            InitializeComponent();
        }
    }
}
