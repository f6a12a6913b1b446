/*
 * Code-behind that adds no logic of its own: the constructor only loads the XAML-defined content
 * through InitializeComponent.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ViewModel.Assigner;
using PRIRORA.WpfCustomControls;
using MouseButtonState = System.Windows.Input.MouseButtonState;

namespace PRIRORA.SetupMenu.Controls.Live.DawControl
{
	/// <summary>
	/// Interaction logic for DawControlGroupBoxView.xaml
	/// </summary>
	public partial class DawControlGroupBoxView
	{
		public DawControlGroupBoxView()
		{
			InitializeComponent();
		}
	}
}
