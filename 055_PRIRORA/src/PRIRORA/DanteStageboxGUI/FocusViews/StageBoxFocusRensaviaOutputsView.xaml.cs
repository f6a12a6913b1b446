/*
 * Filters the output channel-pair collection view to enabled pairs. When input is released over
 * the list box, it invalidates the selection properties so they are re-evaluated.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestUtils;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.DanteStageboxGUI.FocusViews
{
	/// <summary>
	/// Interaction logic for StageBoxFocusRensaviaOutputsView.xaml
	/// </summary>
	public partial class StageBoxFocusRensaviaOutputsView
	{
		#region Constructor(s)

		public StageBoxFocusRensaviaOutputsView()
		{
			InitializeComponent();
		}

		#endregion Constructor(s)

		private void OutputsViewListBox_OnInputUp( object sender, InputEventArgs e )
		{
			// Touch input returns early unless ProcessUtil.ShouldHandleTouchEvents is true.
			if( e is TouchEventArgs && !ProcessUtil.ShouldHandleTouchEvents )
			{
				return;
			}

			if( sender is PriroraListBox listbox )
			{
				// Only a PriroraListBox sender is refreshed, and other senders are ignored.
				listbox.InvalidateProperty( Selector.SelectedItemProperty );
				listbox.InvalidateProperty( Selector.SelectedIndexProperty );
			}
		}

		private void RensaviaOutputPairs_OnFilter( object sender, FilterEventArgs e )
		{
			if( !(e.Item is IChannelPairVm source) )
			{
				return;
			}
			// Items that are not IChannelPairVm keep the filter's existing Accepted value.
			e.Accepted = source.Enabled;
		}

		private void OutputsViewListBox_OnSelectionChanged( object sender, SelectionChangedEventArgs e )
		{
		}
	}
}
