/*
 * Code-behind for a WPF user control whose constructor only loads the visual tree declared in its
 * XAML markup.
 */
using System.Windows.Controls;

namespace PRIRORA.DanteStageboxGUI.FocusViews.ParametersViews
{
	/// <summary>
	/// Interaction logic for FocusInputChannelGainCompensationView.xaml
	/// </summary>
	public partial class FocusInputChannelGainCompensationView : UserControl
	{
		public FocusInputChannelGainCompensationView()
		{
			InitializeComponent();
		}
	}
}
