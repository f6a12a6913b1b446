/*
 * Manages a bank selector screen made of layer panels, shown one page at a time, and bank panels.
 * When the current tile or the tile list changes, it looks up the tile's name, restores the layer
 * last picked for that tile and presses that layer's button. Changes to layer state, to the preset
 * or user layer LEDs, or to the screen bank metadata recompute which single bank panel is
 * highlighted. The child panels call back into this object to record selections and to refresh
 * highlights. Load must run before the assigner controls are built and carry data.
 */
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace PRIRORA.ChannelView.ViewModels.Common
{
	/// <summary>
	/// This BankSelector deals with layers, layer presets and layer banks.
	///   Layer selection is mutually exclusive within a screen.
	///   Bank selection is mutually exclusive within a screen.
	/// </summary>
	public class BankSelectorViewModel : ContainerViewModel
	{
		public bool m_bankChangeSelectedHere;

		#region public BankSelectorViewModel
		/// <summary>
		/// Defining dict object
		/// </summary>
		public ConcurrentDictionary<int, int> LayerSelectedStatesDict { get; } = new ConcurrentDictionary<int, int>();

		/// <summary>
		/// Sets up the paging state, creates one panel per layer and per bank, fills the first page
		/// and wires the change events and paging commands.
		/// </summary>
		public BankSelectorViewModel(int numLayers,
			int numLayersPerPage,
			int numBanks,
			int numBanksPerPage)
		{
			//Input
			m_numLayersPerPage = numLayersPerPage;
			m_numBanksPerPage = numBanksPerPage;

			//Initialize
			TotalLayerPages = (numLayers % numLayersPerPage == 0)
				? numLayers / numLayersPerPage
				: (numLayers / numLayersPerPage) + 1;
			// The page count above is a ceiling division: 10 layers at 4 per page give 10 / 4 + 1
			// = 3 pages, while 8 layers give exactly 2. Paging always starts at page 1.
			CurrentLayerPage = 1;
			// The radio has three fixed entries. Its single true entry marks the current page and
			// is shifted by ChangeLayerPage.
			CurrentLayerPageRadio = new ObservableCollection<bool>(new[]
			{
				true, false, false
			});
			// PageLeftEnabled keeps its default of false because page 1 is current. Right paging
			// is enabled unless there is only one page.
			PageRightEnabled = CurrentLayerPage != TotalLayerPages;

			//Children
			AddChildren(PresetLayers = new LedSwitchAssignerControlViewModel(),
				UserLayers = new LedSwitchAssignerControlViewModel(),
				BankSelectorCurrentTile = new IntAssignerControlViewModel(0),
				BankSelectorTileList = new TileListViewModel(),
				BankSelectorSendBankToScreen = new LedSwitchAssignerControlViewModel(),
				CurrentScreenBank = new LayerPositionAssignerControlViewModel());

			// Layer panels get indexes 0 to numLayers - 1. Each keeps a reference to this selector
			// so it can record selections.
			AddChildren(LayerPanel = Enumerable
				.Range(0, numLayers)
				.Select(CreateLayerPanel)
				.ToArray());

			AddChildren(BankPanel = Enumerable
				.Range(0, numBanks)
				.Select(CreateBankPanel)
				.ToArray());

			CurrentLayerPanelPage = new RangeEnabledObservableCollection<LayerBankPanelViewModel>();
			// The bank page is a fixed-size array. Array.Copy below throws ArgumentException if
			// numBanksPerPage exceeds numBanks.
			CurrentBankPanelPage = new LayerBankPanelViewModel[numBanksPerPage];

			// Take returns fewer panels when there are fewer layers than one page holds.
			CurrentLayerPanelPage.AddRange(LayerPanel.Take(m_numLayersPerPage));
			Array.Copy(BankPanel, 0, CurrentBankPanelPage, 0, m_numBanksPerPage);

			// The tile name lookup needs both the current tile number and the tile list, so a
			// change to either one reruns it.
			BankSelectorCurrentTile.IntValueChanged += OnCurrentTileChanged;
			BankSelectorTileList.ListChanged += OnCurrentTileChanged;
			// Any change that can affect the bank highlight leads to
			// UpdateLayerPopoutSelectedVisuals.
			CurrentScreenBank.EventArgsReceived += OnLayerStateChanged;
			PresetLayers.BoolLedStateChanged += OnLayerStateChanged;
			UserLayers.BoolLedStateChanged += OnLayerStateChanged;

			PageLayersLeftCommand = new AttachedCommandBehavior.SimpleCommand
			{
				ExecuteDelegate = PageLayersLeft
			};
			PageLayersRightCommand = new AttachedCommandBehavior.SimpleCommand
			{
				ExecuteDelegate = PageLayersRight
			};
		}
		#endregion


		#region public properties
		public string CurrentTileName
		{
			get => _currentTileName;
			set
			{
				if (_currentTileName == value)
					return;
				_currentTileName = value;
				OnPropertyChanged();
			}
		}

		public int CurrentLayerPage
		{
			get => _currentLayerPage;
			private set
			{
				if (_currentLayerPage == value)
					return;
				_currentLayerPage = value;
				OnPropertyChanged();
			}
		}

		public int TotalLayerPages
		{
			get => _totalLayerPages;
			private set
			{
				if (_totalLayerPages == value)
					return;
				_totalLayerPages = value;
				OnPropertyChanged();
			}
		}

		public bool PageLeftEnabled
		{
			get => _pageLeftEnabled;
			set
			{
				if (_pageLeftEnabled == value)
					return;
				_pageLeftEnabled = value;
				OnPropertyChanged();
			}
		}

		public bool PageRightEnabled
		{
			get => _pageRightEnabled;
			set
			{
				if (_pageRightEnabled == value)
					return;
				_pageRightEnabled = value;
				OnPropertyChanged();
			}
		}

		public ObservableCollection<bool> CurrentLayerPageRadio
		{
			get => _currentLayerPageRadio;
			private set => _currentLayerPageRadio = value;
		}

		public RangeEnabledObservableCollection<LayerBankPanelViewModel> CurrentLayerPanelPage
		{
			get => _currentLayerPanelPage;
			set => _currentLayerPanelPage = value;
		}

		public LayerBankPanelViewModel[] CurrentBankPanelPage
		{
			get => _currentBankPanelPage;
			private set => _currentBankPanelPage = value;
		}

		public LedSwitchAssignerControlViewModel PresetLayers { get; }
		public LedSwitchAssignerControlViewModel UserLayers { get; }
		public LayerBankPanelViewModel[] LayerPanel { get; }
		public LayerBankPanelViewModel[] BankPanel { get; }
		public IntAssignerControlViewModel BankSelectorCurrentTile { get; }
		public TileListViewModel BankSelectorTileList { get; }
		public LedSwitchAssignerControlViewModel BankSelectorSendBankToScreen { get; }
		public LayerPositionAssignerControlViewModel CurrentScreenBank { get; }

		public ICommand PageLayersLeftCommand { get; }
		public ICommand PageLayersRightCommand { get; }
		#endregion

		#region public override ContainerViewModel

		/// <summary>
		/// Builds the assigner controls of the bank selector and of its layer and bank panels
		/// </summary>
		public override void Load()
		{
			base.Load();

			// Surface-level controls are built first. After that, each layer and bank panel builds
			// its controls under a numbered scope.
			using (var builder = new AssignerScope() { Regularity = AssignerRegularity.PerSurface, Regular = AssignerRegularityHelper.Min(AssignerRegularity.PerSurface) })
				builder.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
				{
					[PresetLayers] = "BankSelectorPresetLayers",
					[UserLayers] = "BankSelectorUserLayers",
					[BankSelectorCurrentTile] = "BankSelectorCurrentTile",
					[BankSelectorTileList] = "BankSelectorTileList",
					[BankSelectorSendBankToScreen] = "BankSelectorSendBankToScreen",
					[CurrentScreenBank] = "CurrentScreenBank",
				});
			using (var builder = new AssignerScope() { NamePrefix = "BankSelectLayerPanel.", Regularity = AssignerRegularity.PerLayer, Regular = 1 })
				LayerPanel.ForEach(vm => { vm.LoadInScope(builder); ++builder.Regular; });
			using (var builder = new AssignerScope() { NamePrefix = "BankSelectBankPanel.", Regularity = AssignerRegularity.PerBank, Regular = 1 })
				BankPanel.ForEach(vm => { vm.LoadInScope(builder); ++builder.Regular; });
		}
		#endregion

		#region private variables
		private string _currentTileName;
		private int _currentLayerPage;
		private int _totalLayerPages;
		private bool _pageLeftEnabled;
		private bool _pageRightEnabled;
		private readonly int m_numLayersPerPage;
		private readonly int m_numBanksPerPage;
		private ObservableCollection<bool> _currentLayerPageRadio;
		private RangeEnabledObservableCollection<LayerBankPanelViewModel> _currentLayerPanelPage;
		private LayerBankPanelViewModel[] _currentBankPanelPage;
		#endregion

		#region private functions
		/// <summary>
		/// Function to Control the Previous and Next Buttons in ViewModel
		/// </summary>
		private void ChangeLayerPage(PageDirection direction)
		{
			// Paging past either end returns early and leaves the enable flags unchanged.
			switch (direction)
			{
				case PageDirection.Left:
					if (CurrentLayerPage == 1)
						return;
					CurrentLayerPage--;
					// Going from page 2 to 1 moves the true entry from index 1 to index 0.
					CurrentLayerPageRadio.Move(CurrentLayerPage, CurrentLayerPage - 1);
					// The page shown is a slice of LayerPanel. With 4 per page, page 3 skips 8
					// panels and takes up to 4, so it shows indexes 8 to 11 or fewer on the last
					// page.
					CurrentLayerPanelPage.ClearAndAddRange(LayerPanel.Skip(m_numLayersPerPage * (CurrentLayerPage - 1)).Take(m_numLayersPerPage));
					break;
				case PageDirection.Right:
					if (CurrentLayerPage == TotalLayerPages)
						return;
					CurrentLayerPage++;
					CurrentLayerPageRadio.Move(CurrentLayerPage - 2, CurrentLayerPage - 1);
					CurrentLayerPanelPage.ClearAndAddRange(LayerPanel.Skip(m_numLayersPerPage * (CurrentLayerPage - 1)).Take(m_numLayersPerPage));
					break;
			}

			// Both flags are recomputed after every move, so the buttons follow the new page.
			PageRightEnabled = CurrentLayerPage != TotalLayerPages;
			PageLeftEnabled = CurrentLayerPage != 1;
		}

		private void OnCurrentTileChanged(object sender, EventArgs e)
		{
			//Layer
			var clientData = BankSelectorCurrentTile.IntValue;
			// Tiles are matched by their first item, the tile number, and the second item gives
			// the display name. If the list is null or has no match, the method stops and the old
			// name stays.
			var layerInformation = BankSelectorTileList.Tiles?.Find(l => l.Item1 == clientData);
			if (layerInformation == null)
				return;

			CurrentTileName = layerInformation.Item2;

			int clientSelectIndex = 0;
			// On a failed lookup, TryGetValue sets the index to 0. So a tile seen for the first
			// time gets layer 0, and that choice is stored.
			if (!LayerSelectedStatesDict.TryGetValue(clientData, out clientSelectIndex))
			{
				LayerSelectedStatesDict.TryAdd(clientData, 0);
			}

			// Only the remembered layer is left highlighted. Its button is then pressed to apply
			// that layer for this tile.
			LayerPanel.ForEach((c => c.ShowAsSelected = false));
			LayerPanel[clientSelectIndex].ShowAsSelected = true;
			LayerPanel[clientSelectIndex].SelectedButton.SendPress();
			UpdateLayerPopoutSelectedVisuals();
		}

		// sets ShowAsSelected on all layer buttons to false
		public void ClearLayersSelected()
		{
			LayerPanel.ForEach((c => c.ShowAsSelected = false));
		}

		private void OnLayerStateChanged(object sender, EventArgs e)
		{
			UpdateLayerPopoutSelectedVisuals();
		}

		/// <summary>
		/// Marks the bank button that holds the layer assigned to the currently selected tile
		/// </summary>
		public void UpdateLayerPopoutSelectedVisuals()
		{
			// The metadata is a space-separated string. Its first token is the layer kind, its
			// second is the screen number and its third is the 1-based layer index.
			if (CurrentScreenBank.LayerMetadata == null)
				return;

			var data = CurrentScreenBank.LayerMetadata.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			var AssignedScreenIsSystemOrUserLayer = (data.Length > 0) && (data[0].Equals(LayerManager.s_systemLayerMetadataName) || data[0].Equals(LayerManager.s_userLayerMetadataName));

			if (!AssignedScreenIsSystemOrUserLayer)
			{
				// Metadata that is neither a system nor a user layer clears every bank highlight.
				BankPanel.ForEach(vm => vm.ShowAsSelected = false);
				return;
			}

			var selectedScreenLayerModeMatches = ((data[0].Equals(LayerManager.s_systemLayerMetadataName) && PresetLayers.BoolLedState)
				|| (data[0].Equals(LayerManager.s_userLayerMetadataName) && UserLayers.BoolLedState));
			// int.Parse throws if a token is not numeric, and indexing throws if fewer than three
			// tokens are present.
			var metadataScreenNumberMatchesSelectedScreen = (int.Parse(data[1]) == BankSelectorCurrentTile.IntValue);
			int assignedLayerIndex = int.Parse(data[2]);
			// The 1-based index becomes a 0-based array index, so metadata layer 5 reads
			// LayerPanel[4].
			var selectedBankButtonIsCurrentlyPressed = LayerPanel[assignedLayerIndex - 1].SelectedButton.BoolLedState;

			// All highlights are cleared first, so at most one bank panel is shown as selected.
			BankPanel.ForEach(vm => vm.ShowAsSelected = false);
			if (selectedScreenLayerModeMatches
			    && metadataScreenNumberMatchesSelectedScreen
			    && selectedBankButtonIsCurrentlyPressed)
			{
				// Integer division maps the bank index to a panel, so 30 / 12 gives BankPanel[2].
				int selectedLayerBankIndex = CurrentScreenBank.BankIndex / 12;
				BankPanel[selectedLayerBankIndex].ShowAsSelected = true;
			}
		}
		#endregion

		/// <summary>
		/// The layer and bank factories receive the indexes produced by Enumerable.Range in the
		/// constructor.
		/// </summary>
		private LayerBankPanelViewModel CreateLayerPanel(int layerIndex)
		{
			return new LayerBankPanelViewModel(this, LayerBankPanelViewModel.LayerOrBank.Layer, layerIndex);
		}

		private LayerBankPanelViewModel CreateBankPanel(int bankIndex)
		{
			return new LayerBankPanelViewModel(this, LayerBankPanelViewModel.LayerOrBank.Bank, bankIndex);
		}

		/// <summary>
		/// The command parameter is ignored, and both commands only choose a direction.
		/// </summary>
		private void PageLayersLeft(object parameter)
		{
			ChangeLayerPage(PageDirection.Left);
		}

		private void PageLayersRight(object parameter)
		{
			ChangeLayerPage(PageDirection.Right);
		}
	}
}
