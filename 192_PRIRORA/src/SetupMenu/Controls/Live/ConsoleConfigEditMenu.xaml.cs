using System.Windows.Controls;

namespace PRIRORA.SetupMenu.Controls.Live
{
	/// <summary>
	/// The console configuration's edit menu in the side bar; a plain page, as the side bar that
	/// places it binds none of its members.
	/// </summary>
	public partial class ConsoleConfigEditMenu : UserControl
	{
		public ConsoleConfigEditMenu()
		{
			InitializeComponent();
		}
	}
}
