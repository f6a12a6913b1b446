/*
 * Code-behind whose constructor only loads the XAML-defined content and adds no handlers or state
 * of its own.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using PRIRORA.ViewModel;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Solo;

namespace PRIRORA.SetupMenu.Controls.Live
{
	/// <summary>
	/// Interaction logic for SoloMetersPopup.xaml
	/// </summary>
	public partial class SoloMetersPopup : System.Windows.Controls.UserControl
	{
		public SoloMetersPopup()
		{
			InitializeComponent();
		}
	}
}
