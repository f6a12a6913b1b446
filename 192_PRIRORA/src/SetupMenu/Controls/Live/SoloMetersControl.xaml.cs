/*
 * Treats the SoloMetersTrigger button's Checked state as a toggle: the click handler flips it, and
 * CloseSoloMetersPopup lets outside callers force it off.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ViewModel.SoloMeters;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls.Primitives;
using PRIRORA.ViewModel;

namespace PRIRORA.SetupMenu.Controls.Live
{
	/// <summary>
	/// Interaction logic for SoloMetersControl.xaml
	/// </summary>
	public partial class SoloMetersControl : System.Windows.Controls.UserControl
	{
		public SoloMetersControl()
		{
			InitializeComponent();
		}

		private void SoloMetersButton_Click(object sender, RoutedEventArgs e)
		{
			SoloMetersTrigger.Checked = !SoloMetersTrigger.Checked;
		}
		/// <summary>
		/// Calling this while the trigger is already unchecked leaves it unchecked.
		/// </summary>
		public void CloseSoloMetersPopup()
		{
			SoloMetersTrigger.Checked = false;
		}
	}
}
