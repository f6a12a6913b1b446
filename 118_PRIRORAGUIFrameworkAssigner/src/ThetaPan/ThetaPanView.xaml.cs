/*
 * Code-behind for a DragPanel view whose constructor only loads its XAML markup.
 */
using PRIRORA.WpfCustomControls;
using System.Windows.Controls;

namespace PRIRORA.GUIFramework.Assigner.ThetaPan
{
	public partial class ThetaPan3DManipulationView : DragPanel
	{
		public ThetaPan3DManipulationView()
		{
			// Elements declared in the markup exist only after this call.
			InitializeComponent();
		}
	}
}
