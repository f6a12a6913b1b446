/*
 * A user control whose constructor only loads the content defined in its XAML.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.DanteDetails.Stagebox
{
	/// <summary>
	/// Interaction logic for StageBoxOutputFocusSettings.xaml
	/// </summary>
	public partial class StageBoxOutputFocusSettings : UserControl
	{
		public StageBoxOutputFocusSettings()
		{
			this.InitializeComponent();
		}
	}
}
