/*
 * Code-behind for the NetIO input parameters view. Its one handler lets a button clear the NetIO
 * input's signal clips.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Shell;
using PRIRORA.ViewModel.Channel;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
	/// <summary>
	/// Interaktionslogik für NetIoInputParametersView.xaml
	/// </summary>
	[SuppressMessage("ReSharper", "UnusedMember.Global")]
	[SuppressMessage("ReSharper", "UnusedMember.Local")]
	[SuppressMessage("ReSharper", "UnusedMemberInSuper.Global")]
	public partial class NetIoInputParametersView
	{
		public NetIoInputParametersView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Takes the view model from the clicked button's DataContext rather than the view's. If
		/// the sender is not a PriroraButton or its context is not an InputDetailsViewModel,
		/// nothing happens.
		/// </summary>
		private void NetIoInputClearFlags_Click(object sender, RoutedEventArgs e)
		{
			var button = sender as PriroraButton;
			if (button != null)
			{
				var dataContext = button.DataContext as InputDetailsViewModel;
				if (dataContext != null)
				{
					dataContext.NetIoInput.ClearSignalClips();
				}
			}
		}
	}
}
