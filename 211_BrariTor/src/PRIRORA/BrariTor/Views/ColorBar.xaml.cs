using System.Windows.Controls;
using PRIRORA.UtilsLib;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for ColorBar.xaml
    /// </summary>
    public partial class ColorBar
    {
        /// <summary>
        /// Layout is defined entirely in the XAML.
        /// </summary>
        public ColorBar()
        {
            InitializeComponent();
        }
    }
}
