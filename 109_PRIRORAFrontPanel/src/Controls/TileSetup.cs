/*
 * A user control holding only its XAML-defined tile setup content.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Controls
{
	public partial class TileSetup : UserControl
	{
		public TileSetup()
		{
			InitializeComponent();
		}
	}
}
