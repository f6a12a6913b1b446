/*
 * WPF user control whose constructor only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace PRIRORA.FrontPanel.Shared
{
	public partial class TouchGlowBorder : UserControl
	{
		public TouchGlowBorder()
		{
			InitializeComponent();
		}
	}
}
