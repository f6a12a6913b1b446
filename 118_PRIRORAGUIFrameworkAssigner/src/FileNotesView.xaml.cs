/*
 * Code-behind for a WPF user control that only loads its XAML-defined layout.
 */
using System.Windows.Controls;
using PRIRORA.UIFramework;
using PRIRORA.VirtualKeyboard;

namespace PRIRORA.GUIFramework.Assigner
{
	public partial class FileNotesView : UserControl
	{

		public FileNotesView()
		{
			InitializeComponent();
		}

		
	}
}
