/*
 * Code-behind whose constructor only builds the view from its XAML.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for ColouredBackgroundLedAssignerControlLegendFirstCharView.xaml
    /// </summary>
    public partial class ColouredBackgroundLedAssignerControlLegendFirstCharView
    {
        /// <summary>
        /// Only InitializeComponent runs here; the view's look and behaviour come entirely from the
        /// XAML.
        /// </summary>
        public ColouredBackgroundLedAssignerControlLegendFirstCharView()
        {
            InitializeComponent();
        }
    }
}
