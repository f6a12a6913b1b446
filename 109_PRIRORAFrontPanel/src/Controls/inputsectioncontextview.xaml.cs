using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
	/// <summary>
	/// Interaction logic for InputSectionContextView.xaml
	/// </summary>
	public partial class InputSectionContextView : UserControl
	{
		/// <summary>
		/// InitializeComponent loads the XAML; named elements are null until it runs.
		/// </summary>
		public InputSectionContextView()
		{
			InitializeComponent();
		}
	}
}
