/*
 * Derives from ContentControl rather than UserControl, and adds no members beyond a constructor
 * that loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.Effects.ViewModels;
using PRIRORA.BrariTor;
using PRIRORA.GUIFramework.Assigner;

namespace PRIRORA.Effects.Controls.Live.MainScreen
{
	/// <summary>
	/// Interaction logic for SelectedEffectView.xaml
	/// </summary>
	public partial class SelectedEffectView : ContentControl
	{
		#region ctor
		public SelectedEffectView()
		{
			// Builds the visual content declared in the paired markup.
			InitializeComponent();
		}
		#endregion
	}
}
