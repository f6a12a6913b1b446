/*
 * Filters the channel-pair collection view down to enabled pairs. When input is released on the
 * list box, it refreshes the list box's selection properties.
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
	/// Interaction logic for StageBoxFocusRensaviaInputsView.xaml
	/// </summary>
	public partial class StageBoxFocusRensaviaInputsView
	{
		/// <summary>
		/// Defaults to false and can be bound from XAML through the dependency property system.
		/// </summary>
		public static readonly DependencyProperty ChannelSwitchesEnabledProperty =
			DependencyProperty.Register(
				"ChannelSwitchesEnabled", typeof( bool ), typeof( StageBoxFocusRensaviaInputsView ), new PropertyMetadata( false ) );

		public bool ChannelSwitchesEnabled
		{
			get => ( bool )GetValue( ChannelSwitchesEnabledProperty );
			set => SetValue( ChannelSwitchesEnabledProperty, value );
		}

		#region Constructor(s)

		public StageBoxFocusRensaviaInputsView()
		{
			InitializeComponent();
		}

		#endregion Constructor(s)

		private void InputsViewListBox_OnInputUp( object sender, InputEventArgs e )
		{
			// Touch events are dropped unless ProcessUtil.ShouldHandleTouchEvents is true, while
			// any other InputEventArgs passes this check.
			if( e is TouchEventArgs && !ProcessUtil.ShouldHandleTouchEvents )
			{
				return;
			}

			if( sender is PriroraListBox listbox )
			{
				// Invalidating both properties makes the list box re-evaluate SelectedItem and
				// SelectedIndex from their effective sources, such as bindings, after the input
				// ends.
				listbox.InvalidateProperty( Selector.SelectedItemProperty );
				listbox.InvalidateProperty( Selector.SelectedIndexProperty );
			}
		}

		private void RensaviaInputPairs_OnFilter( object sender, FilterEventArgs e )
		{
			if( !(e.Item is IChannelPairVm source) )
			{
				return;
			}
			// Items that are not IChannelPairVm leave Accepted unchanged, and a pair is shown only
			// while its Enabled is true.
			e.Accepted = source.Enabled;
		}

		private void InputsViewListBox_OnSelectionChanged( object sender, SelectionChangedEventArgs e )
		{
		}
	}
}
