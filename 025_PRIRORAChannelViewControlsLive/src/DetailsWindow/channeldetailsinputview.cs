/*
 * Code-behind for a channel details input view that tells its ChannelDetailsViewModel whether the
 * route menu is visible.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Shell;
using ChannelView.ViewModels.Live.DetailsWindow;
using PRIRORA.ChannelView.Controls.Common;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
	/// <summary>
	/// Interaktionslogik für ChannelDetailsInputView.xaml
	/// </summary>
	[SuppressMessage("ReSharper", "UnusedMember.Global")]
	public partial class ChannelDetailsInputView
	{
		public ChannelDetailsInputView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Runs each time RouteMenu's IsVisible changes and passes the new state on. If the
		/// DataContext is not a ChannelDetailsViewModel, the call is skipped.
		/// </summary>
		private void RoutingMenu_VisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			var vm = DataContext as ChannelDetailsViewModel;
			vm?.SetRouteMenuVisibility(RouteMenu.IsVisible);
		}
	}
}
