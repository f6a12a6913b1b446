/*
 * Drives a bank-selector screen made of five layer panels, five bank panels and several shared
 * assigner controls, and keeps their "selected" highlights in line with what the device reports.
 * The constructor builds every child, wires the tile events and highlights the first layer; Load
 * must then bind the controls by name through assigner scopes. Layer and bank panels call back
 * into ClearLayersAndBanks, ClearBanks and the shared m_bankChangeSelectedHere flag.
 * OnCurrentScreenBankReceived reads that flag to tell a bank change made on this screen from one
 * made elsewhere, and clears bank highlights only for the latter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using AttachedCommandBehavior;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.UIFramework;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    /// <summary>
    /// Represents the Bank Selector used to navigate layers and tiles.
    /// </summary>
    public class BankSelectorViewModel : ContainerViewModel
    {
        /// <summary>
        /// Set by a bank panel just before it sends its press, and cleared by the next screen-bank
        /// event, so that the echo of a local selection does not wipe the highlight it just set.
        /// </summary>
        public bool m_bankChangeSelectedHere;
        /// <summary>
        /// Layer and index from the most recent screen-bank event; the next event is compared
        /// against them to decide whether the reported bank really moved.
        /// </summary>
        private string m_lastModifiedLayer;
        private int m_lastModifiedIndex;
        private string m_currentTileName;
        private readonly LedSwitchAssignerControlViewModel m_presetLayers;
        private readonly LedSwitchAssignerControlViewModel m_userLayers;
        /// <summary>
        /// Always five entries, created in the constructor; index 0 is the layer selected on reset.
        /// </summary>
        private readonly LayerBankPanelViewModel[] m_layerPanel;
        private readonly LayerBankPanelViewModel[] m_bankPanel;
        private readonly IntAssignerControlViewModel m_bankSelectorCurrentTile;
        private readonly TileListViewModel m_bankSelectorTileList;
        private readonly LedSwitchAssignerControlViewModel m_bankSelectorSendBankToScreen;
        private readonly LayerPositionAssignerControlViewModel m_currentScreenBank;
        private readonly ICommand m_resetCommand;
        private readonly ICommand m_clearBanksCommand;

        public BankSelectorViewModel()
        {
            AddChildren(new PRIRORA.UIFramework.ViewModel[]
            {
                m_presetLayers = new LedSwitchAssignerControlViewModel(),m_userLayers = new LedSwitchAssignerControlViewModel(),
                m_bankSelectorCurrentTile = new IntAssignerControlViewModel(),
                m_bankSelectorTileList = new TileListViewModel(),
                m_bankSelectorSendBankToScreen = new LedSwitchAssignerControlViewModel(),
                m_currentScreenBank = new LayerPositionAssignerControlViewModel()
            });

            // Enumerable.Repeat(0, 5) only supplies five items to project, so each panel is a new
            // instance passed this parent and its kind.
            AddChildren(m_layerPanel = Enumerable.Repeat(0, 5).Select(i => new LayerBankPanelViewModel(this, LayerBankPanelViewModel.LayerOrBank.Layer)).ToArray());
            AddChildren(m_bankPanel = Enumerable.Repeat(0, 5).Select(i => new LayerBankPanelViewModel(this, LayerBankPanelViewModel.LayerOrBank.Bank)).ToArray());

            
            // Both a new tile number and a new tile list can change which name applies, so both
            // events share one handler.
            m_bankSelectorCurrentTile.IntValueChanged += OnCurrentTileChanged;
            
            m_bankSelectorTileList.ListChanged += OnCurrentTileChanged;
            

            // Runs before the commands and the screen-bank subscription exist; it needs only the
            // layer and bank panels built above.
            ClearAllAndSelectFirstLayer();

            m_resetCommand = new SimpleCommand
            {
                ExecuteDelegate = obj => ClearAllAndSelectFirstLayer()
            };

            m_clearBanksCommand = new SimpleCommand
            {
                ExecuteDelegate = obj => ClearBanks()
            };

            // Subscribed last, so the reset above cannot trigger a bank clear through this
            // handler.
            m_currentScreenBank.EventArgsReceived += OnCurrentScreenBankReceived;
        }

        public string CurrentTileName
        {
            get { return m_currentTileName; }
            set
            {
                // Assigning the same name again raises no PropertyChanged.
                if (m_currentTileName == value)
                {
                    return;
                }
                m_currentTileName = value;
                OnPropertyChanged("CurrentTileName");
            }
        }

        public LedSwitchAssignerControlViewModel PresetLayers
        {
            get { return m_presetLayers; }
        }

        public LedSwitchAssignerControlViewModel UserLayers
        {
            get { return m_userLayers; }
        }

        public LayerBankPanelViewModel[] LayerPanel
        {
            get { return m_layerPanel; }
        }

        public LayerBankPanelViewModel[] BankPanel
        {
            get { return m_bankPanel; }
        }

        public IntAssignerControlViewModel BankSelectorCurrentTile
        {
            get { return m_bankSelectorCurrentTile; }
        }

        public TileListViewModel BankSelectorTileList
        {
            get { return m_bankSelectorTileList; }
        }

        public LedSwitchAssignerControlViewModel BankSelectorSendBankToScreen
        {
            get { return m_bankSelectorSendBankToScreen; }
        }

        public LayerPositionAssignerControlViewModel CurrentScreenBank
        {
            get { return m_currentScreenBank; }
        }

        public ICommand ResetCommand
        {
            get { return m_resetCommand; }
        }

        public ICommand ClearBanksCommand
        {
            get { return m_clearBanksCommand; }
        }

        /// <summary>
        /// Clears every highlight, then presses and highlights the first layer, the same steps
        /// LayerBankPanelViewModel.Select takes for a layer but without its Empty or already-lit
        /// checks. It relies on LayerPanel holding at least one panel.
        /// </summary>
        public void ClearAllAndSelectFirstLayer()
        {
            ClearLayersAndBanks();
            LayerPanel[0].SelectedButton.SendPress();
            LayerPanel[0].ShowAsSelected = true;
        }

        /// <summary>
        /// Choosing a layer makes any bank highlight stale, so clearing layers always clears banks
        /// too.
        /// </summary>
        public void ClearLayersAndBanks()
        {
            LayerPanel.ForEach(r => r.ShowAsSelected = false);
            ClearBanks();
        }

        public void ClearBanks()
        {
            // Changes only the local highlight and sends nothing to the device.
            BankPanel.ForEach(r => r.ShowAsSelected = false);
        }

        public override void Load()
        {
            base.Load();

            // The six shared controls are bound once per surface, each to the name given in the
            // dictionary.
            using (var scope = new AssignerScope
            {
                Regularity = AssignerRegularity.PerSurface,
                Regular = AssignerRegularityHelper.Min(AssignerRegularity.PerSurface)
            })
            {
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {PresetLayers, "BankSelectorPresetLayers"},
                    {UserLayers, "BankSelectorUserLayers"},
                    {BankSelectorCurrentTile, "BankSelectorCurrentTile"},
                    {BankSelectorTileList, "BankSelectorTileList"},
                    {BankSelectorSendBankToScreen, "BankSelectorSendBankToScreen"},
                    {CurrentScreenBank, "CurrentScreenBank"},
                });
            }

            // Each layer panel loads with the current Regular before it is raised, so the five
            // panels get 1, 2, 3, 4 and 5 in order; the bank scope below follows the same pattern
            // with PerBank.
            using (var layerPanelSearcher = new AssignerScope
                                            {
                                                NamePrefix = "BankSelectLayerPanel.",
                                                Regularity = AssignerRegularity.PerLayer,
                                                Regular = 1
                                            })
            {
                LayerPanel.ForEach(layerBankPanelViewModel =>
                {
                    layerBankPanelViewModel.LoadInScope(layerPanelSearcher);
                    layerPanelSearcher.Regular++;
                });
            }

            using (var panelSearcher = new AssignerScope
            {
                NamePrefix = "BankSelectBankPanel.",
                Regularity = AssignerRegularity.PerBank,
                Regular = 1
            })
            {
                BankPanel.ForEach(layerBankPanelViewModel =>
                {
                    layerBankPanelViewModel.LoadInScope(panelSearcher);
                    panelSearcher.Regular++;
                });
            }
        }

        private void OnCurrentTileChanged(object sender, EventArgs e)
        {
            // If Tiles is null, Find is never called and tile stays null; otherwise the first
            // entry whose number equals the current tile is used.
            var tile =
                BankSelectorTileList.Tiles?.Find(
                    t => t.Item1 == BankSelectorCurrentTile.IntValue);

            // When no tile matches, the previous name stays shown instead of being blanked.
            if (tile == null)
            {
                return;
            }

            CurrentTileName = tile.Item2;
        }

        private void OnCurrentScreenBankReceived(object sender, EventArgs e)
        {
            // A pending local selection is consumed here, so only the first event after it is
            // exempt from clearing.
            if (m_bankChangeSelectedHere)
            {
                m_bankChangeSelectedHere = false;
            }
            else
            {
                // Example: the last event was layer "A", index 2, and the new one is "A", index 3
                // with no local press, so the bank highlight is cleared; a repeat of "A", index 2
                // leaves it.
                if (m_lastModifiedLayer != CurrentScreenBank.LayerMetadata ||
                    m_lastModifiedIndex != CurrentScreenBank.BankIndex)
                {
                    ClearBanks();
                }
            }

            // Stored on both paths so the next comparison is always against the latest reported
            // bank.
            m_lastModifiedLayer = CurrentScreenBank.LayerMetadata;
            m_lastModifiedIndex = CurrentScreenBank.BankIndex;
        }

    }
}
