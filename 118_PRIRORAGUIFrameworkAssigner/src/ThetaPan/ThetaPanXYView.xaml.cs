using PRIRORA.WpfCustomControls;
using System.Windows.Controls;

namespace PRIRORA.GUIFramework.Assigner.ThetaPan
{
	/// <summary>
	/// ThetaPanViewXY.xaml is a lot like ThetaPanView, but it only
	/// presents the theta and radius with some restraints but gains
	/// additional mobility due to the added dimension and better
	/// positional control.
	/// </summary>
	public partial class ThetaPanXyPlaneManipulationView : DragPanel
	{
		public ThetaPanXyPlaneManipulationView()
		{
			// Loads the XAML markup; this view declares no children and adds no behavior beyond
			// DragPanel.
			InitializeComponent();
		}
	}
}
