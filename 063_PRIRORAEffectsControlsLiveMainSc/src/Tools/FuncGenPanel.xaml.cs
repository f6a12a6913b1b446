/*
 * WPF UserControl in the Tools namespace whose constructor only loads its XAML; the class holds no
 * fields or methods.
 */
namespace PRIRORA.Effects.Controls.Live.MainScreen.FX.Tools
{
	#region Using

	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media.Animation;
	using System.Windows.Threading;
	using PRIRORA.Effects.ViewModels;

	#endregion

	/// <summary>
	/// Interaction logic for FuncGenPanel.xaml
	/// </summary>
	public partial class FuncGenPanel : UserControl
	{

		#region ctor
		public FuncGenPanel()
		{
			// Loads the paired markup, and must stay first in the constructor.
			this.InitializeComponent();
		}
		#endregion
	}
}
