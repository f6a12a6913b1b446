/*
 * Loads the compressor view. Clicking the solo-source button opens that button's context menu to
 * its right.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Dynamics
{
	public partial class MultiBandCompControl
	{
		public MultiBandCompControl()
		{
			InitializeComponent();
		}

		private void SoloSourceButton_Click(object sender, RoutedEventArgs e)
		{
			// Placement is set before IsOpen so the menu opens on the right side.
			SoloSourceButton.ContextMenu.Placement = PlacementMode.Right;
			SoloSourceButton.ContextMenu.IsOpen = true;
		}
	}
}
