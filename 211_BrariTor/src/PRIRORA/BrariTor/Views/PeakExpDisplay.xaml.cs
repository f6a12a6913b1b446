/*
 * Code-behind for a view whose content comes entirely from its XAML; the constructor only loads
 * that markup.
 */
using System.Windows.Controls;
using System.Windows.Media;
using Brushes = PRIRORA.UIFramework.Brushes;

namespace PRIRORA.BrariTor.Views
{
    /// <summary>
    /// Interaction logic for PeakExpDisplay.xaml
    /// </summary>
	public partial class PeakExpDisplay
	{
        public PeakExpDisplay()
		{
			InitializeComponent();
        }
	}
}
