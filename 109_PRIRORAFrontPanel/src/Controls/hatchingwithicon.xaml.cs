using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
	/// <summary>
	/// Interaction logic for HatchingWithIcon.xaml
	/// </summary>
	public partial class HatchingWithIcon : UserControl
	{
		/// <summary>
		/// InitializeComponent loads the XAML; named elements are null until it runs.
		/// </summary>
		public HatchingWithIcon()
		{
			InitializeComponent();
		}
	}
}
