/*
 * Code-behind for a fader user control; all of its content comes from the XAML loaded by
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PRIRORA.BrariTor.CompoundControls
{
	/// <summary>
	/// Interaction logic for GFlexFaderControl.xaml
	/// </summary>
	public partial class GFlexFaderControl : UserControl
	{
		#region constructor
		public GFlexFaderControl()
		{
			InitializeComponent();
		}
		#endregion
	}
}
