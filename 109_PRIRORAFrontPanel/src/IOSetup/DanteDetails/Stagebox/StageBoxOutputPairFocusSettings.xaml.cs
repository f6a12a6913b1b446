/*
 * A user control whose constructor only loads the content defined in its XAML markup.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.IOSetup.DanteDetails.Stagebox
{
	/// <summary>
	/// Interaction logic for StageBoxOutputPairFocusSettings.xaml
	/// </summary>
	public partial class StageBoxOutputPairFocusSettings : UserControl
	{
		public StageBoxOutputPairFocusSettings()
		{
			this.InitializeComponent();
		}
	}
}
