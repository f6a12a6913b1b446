/*
 * Loads the control's XAML only at run time.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Delay
{
	/// <summary>
	/// Interaction logic for BPMControl.xaml
	/// </summary>
	public partial class BPMControl
	{
		public BPMControl()
		{
			// In design mode the constructor returns before InitializeComponent, so the designer
			// shows none of the XAML content.
			if (DesignerProperties.GetIsInDesignMode(this))
				return;
			InitializeComponent();
		}
	}
}
