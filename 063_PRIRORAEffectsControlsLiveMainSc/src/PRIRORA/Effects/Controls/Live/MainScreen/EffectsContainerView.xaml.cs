/*
 * WPF UserControl whose code-behind only loads its XAML markup when it is constructed.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.Effects.ViewModels;

namespace PRIRORA.Effects.Controls.Live.MainScreen
{
	/// <summary>
	/// Interaction logic for EffectsContainerView.xaml
	/// </summary>
	public partial class EffectsContainerView : UserControl
	{
		#region ctor
		public EffectsContainerView()
		{
			// Elements named in the markup exist only after this call.
			this.InitializeComponent();
		}
		#endregion
	}
}
