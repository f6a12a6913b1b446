/*
 * Shows the selected and the active solo feed point for two solo paths as text, and lets the user
 * pick a feed point from one shared popup menu. When the DataContext is a FaderPanelViewModel, the
 * control subscribes to PropertyChanged on four of its values. Each handler turns the new value
 * into a display name and writes it to a dependency property. Clicking either solo button records
 * which value the popup acts on and toggles the popup. Picking a menu item sends that item's feed
 * point to the recorded value and closes the popup.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Shell;
using PRIRORA.ChannelView.ViewModels.Live.DetailsWindow;
using PRIRORA.DisplayUtils;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Channel;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
	/// <summary>
	/// Interaktionslogik für FaderControl.xaml
	/// </summary>
	[SuppressMessage("ReSharper", "UnusedMember.Local")]
	[SuppressMessage("ReSharper", "UnusedVariable")]
	public partial class FaderControl
	{
		#region Dependency Properties

		/// <summary>
		/// XAML binds to the registered name, here "Solo1Text", not to the field name; the same
		/// holds for the other three properties, and each starts as an empty string.
		/// </summary>
		public static readonly DependencyProperty Solo1Display =
			DependencyProperty.Register("Solo1Text", typeof(string), typeof(FaderControl),
				new UIPropertyMetadata(""));

		public static readonly DependencyProperty Solo1ActiveFeedPointDisplay =
			DependencyProperty.Register("Solo1ActiveFeedPointText", typeof(string), typeof(FaderControl),
				new UIPropertyMetadata(""));

		public static readonly DependencyProperty Solo2Display =
			DependencyProperty.Register("Solo2Text", typeof(string), typeof(FaderControl),
				new UIPropertyMetadata(""));

		public static readonly DependencyProperty Solo2ActiveFeedPointDisplay =
			DependencyProperty.Register("Solo2ActiveFeedPointText", typeof(string), typeof(FaderControl),
				new UIPropertyMetadata(""));

		/// <summary>
		/// One menu item is built for each entry, in this order, so the array sets both the choices
		/// offered and their order in the popup.
		/// </summary>
		private static readonly PathMainSoloFeedPoint[] s_validFeedPoints =
		{
			PathMainSoloFeedPoint.UseBusDefault,
			PathMainSoloFeedPoint.NoFeed,
			PathMainSoloFeedPoint.PreFader,
			PathMainSoloFeedPoint.PostAll
		};

		public string Solo1Text
		{
			get { return (string) GetValue(Solo1Display); }
			set { SetValue(Solo1Display, value); }
		}

		public string Solo2Text
		{
			get { return (string) GetValue(Solo2Display); }
			set { SetValue(Solo2Display, value); }
		}

		public string Solo1ActiveFeedPointText
		{
			get { return (string) GetValue(Solo1ActiveFeedPointDisplay); }
			set { SetValue(Solo1ActiveFeedPointDisplay, value); }
		}

		public string Solo2ActiveFeedPointText
		{
			get { return (string) GetValue(Solo2ActiveFeedPointDisplay); }
			set { SetValue(Solo2ActiveFeedPointDisplay, value); }
		}

		#endregion

		#region Private Fields

		/// <summary>
		/// The solo value the popup acts on, set by the button click that opened it. If the
		/// DataContext is not a FaderPanelViewModel, it keeps the value from the previous click.
		/// </summary>
		private InputViewModel _soloValue;
		/// <summary>
		/// The view model whose events are currently subscribed, kept so that detaching removes the
		/// handlers from that same instance even after DataContext has moved on.
		/// </summary>
		private FaderPanelViewModel _viewModel;
		private readonly TouchContextMenu _soloFeedPointPopup = new TouchContextMenu();

		#endregion

		/// <summary>
		/// Clearing the button's ContextMenu on close means the popup is the button's context menu
		/// only while it is open.
		/// </summary>
		private void SoloContextMenuOnClosed(object sender, RoutedEventArgs routedEventArgs)
		{
			var button = _soloFeedPointPopup.PlacementTarget as PriroraButton;
			if (button != null)
			{
				//default menu for custom connections
				button.ContextMenu = null;
			}
		}

		private void SoloContextMenuOnOpened(object sender, RoutedEventArgs routedEventArgs)
		{
			var button = _soloFeedPointPopup.PlacementTarget as PriroraButton;
			if (button != null)
			{
				//custom context menu for solo source only
				button.ContextMenu = _soloFeedPointPopup;
			}
		}

		/// <summary>
		/// The menu is built once per control; every item shares the same two release handlers,
		/// which find the chosen feed point through the item's Tag.
		/// </summary>
		public FaderControl()
		{
			InitializeComponent();
			DataContextChanged += OnDataContextChanged;
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;

			_soloFeedPointPopup.Placement = PlacementMode.Left;
			_soloFeedPointPopup.StaysOpen = false;
			foreach (var feedPoint in s_validFeedPoints)
			{
				var item = new MenuItem
					{Header = SoloFeedNames.FullDisplayName(feedPoint), Tag = feedPoint};
				item.PreviewMouseLeftButtonUp += menuItem_MouseLeftButtonUp;
				item.TouchUp += menuItem_TouchUp;
				_soloFeedPointPopup.Items.Add(item);
			}

			_soloFeedPointPopup.Opened += SoloContextMenuOnOpened;
			_soloFeedPointPopup.Closed += SoloContextMenuOnClosed;
		}

		/// <summary>
		/// Detaching first removes the handlers from the old view model before the new one is
		/// subscribed.
		/// </summary>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			DetachDataAction();
			TryAttachDataObserver();
		}

		private void TryAttachDataObserver()
		{
			var fdvm = DataContext as FaderPanelViewModel;
			// The _viewModel null check stops a second subscription when Loaded arrives after
			// DataContextChanged has already attached.
			if (fdvm != null && _viewModel == null)
			{
				fdvm.Solo1Value.PropertyChanged += OnSolo1ValueOutputValueChanged;
				fdvm.Solo2Value.PropertyChanged += OnSolo2ValueOutputValueChanged;
				fdvm.Solo1ActiveFeedPoint.PropertyChanged += OnSolo1ActiveFeedPointValueChanged;
				fdvm.Solo2ActiveFeedPoint.PropertyChanged += OnSolo2ActiveFeedPointValueChanged;
				_viewModel = fdvm;
			}
		}

		private void DetachDataAction()
		{
			if (_viewModel != null)
			{
				_viewModel.Solo1Value.PropertyChanged -= OnSolo1ValueOutputValueChanged;
				_viewModel.Solo2Value.PropertyChanged -= OnSolo2ValueOutputValueChanged;
				_viewModel.Solo1ActiveFeedPoint.PropertyChanged -= OnSolo1ActiveFeedPointValueChanged;
				_viewModel.Solo2ActiveFeedPoint.PropertyChanged -= OnSolo2ActiveFeedPointValueChanged;
				_viewModel = null;
			}
		}

		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			TryAttachDataObserver();
		}

		private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
		{
			DetachDataAction();
		}

		/// <summary>
		/// Marks the current feed point in the menu, then toggles the popup, so a second click on
		/// the same button closes it.
		/// </summary>
		private void ShowPopupMenu()
		{
			if (_soloValue == null)
			{
				return;
			}

			foreach (MenuItem menuItem in _soloFeedPointPopup.Items)
			{
				// An item is checked only if its tag equals the current output value as an int.
				// For example, an output of PreFader checks only the PreFader item, and a null
				// output leaves every item unchecked.
				menuItem.IsChecked = _soloValue.OutputValue != null && (int) menuItem.Tag == (int) _soloValue.OutputValue;
			}
			_soloFeedPointPopup.IsOpen = !_soloFeedPointPopup.IsOpen;
		}

		private void menuItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			var mi = (MenuItem) sender;
			DetachAction(mi);
		}

		private void menuItem_TouchUp(object sender, TouchEventArgs e)
		{
			var mi = (MenuItem) sender;
			DetachAction(mi);
		}
		
		/// <summary>
		/// Both mouse and touch release come here. The popup closes even when no solo value has
		/// been recorded.
		/// </summary>
		private void DetachAction(MenuItem mi)
		{
			if (_soloValue != null)
			{
				_soloValue.Send(mi.Tag);
			}
			_soloFeedPointPopup.IsOpen = false;
		}

		/// <summary>
		/// The popup is placed at this button, and the menu then reads and sends to Solo1Value.
		/// </summary>
		private void Solo1Popup_OnClick(object sender, RoutedEventArgs e)
		{
			var dataContext = DataContext as FaderPanelViewModel;
			if (dataContext != null)
			{
				_soloValue = dataContext.Solo1Value;
			}
			_soloFeedPointPopup.PlacementTarget = Solo1Popup;
			ShowPopupMenu();
		}

		private void Solo2Popup_OnClick(object sender, RoutedEventArgs e)
		{
			var dataContext = DataContext as FaderPanelViewModel;
			if (dataContext != null)
			{
				_soloValue = dataContext.Solo2Value;
			}
			_soloFeedPointPopup.PlacementTarget = Solo2Popup;
			ShowPopupMenu();
		}

		/// <summary>
		/// The text changes only when the output is a PathMainSoloFeedPoint; any other value leaves
		/// the previous text in place. The handler reads the value from DataContext, not from the
		/// sender. The other three handlers work the same way.
		/// </summary>
		private void OnSolo1ValueOutputValueChanged(object sender, System.EventArgs e)
		{
			var fdvm = DataContext as FaderPanelViewModel;
			if (fdvm != null && fdvm.Solo1Value.OutputValue != null &&
			    fdvm.Solo1Value.OutputValue is PathMainSoloFeedPoint)
			{
				Solo1Text = SoloFeedNames.FullDisplayName((PathMainSoloFeedPoint) fdvm.Solo1Value.OutputValue);
			}
		}

		private void OnSolo2ValueOutputValueChanged(object sender, System.EventArgs e)
		{
			var fdvm = DataContext as FaderPanelViewModel;
			if (fdvm != null && fdvm.Solo2Value.OutputValue != null &&
			    fdvm.Solo2Value.OutputValue is PathMainSoloFeedPoint)
			{
				Solo2Text = SoloFeedNames.FullDisplayName((PathMainSoloFeedPoint) fdvm.Solo2Value.OutputValue);
			}
		}

		private void OnSolo1ActiveFeedPointValueChanged(object sender, System.EventArgs e)
		{
			var fdvm = DataContext as FaderPanelViewModel;
			if (fdvm != null && fdvm.Solo1ActiveFeedPoint.OutputValue != null &&
			    fdvm.Solo1ActiveFeedPoint.OutputValue is PathMainSoloFeedPoint)
			{
				Solo1ActiveFeedPointText =
					SoloFeedNames.FullDisplayName((PathMainSoloFeedPoint) fdvm.Solo1ActiveFeedPoint.OutputValue);
			}
		}

		private void OnSolo2ActiveFeedPointValueChanged(object sender, System.EventArgs e)
		{
			var fdvm = DataContext as FaderPanelViewModel;
			if (fdvm != null && fdvm.Solo2ActiveFeedPoint.OutputValue != null &&
			    fdvm.Solo2ActiveFeedPoint.OutputValue is PathMainSoloFeedPoint)
			{
				Solo2ActiveFeedPointText =
					SoloFeedNames.FullDisplayName((PathMainSoloFeedPoint) fdvm.Solo2ActiveFeedPoint.OutputValue);
			}
		}
	}
}
