/*
 * Drives a layer menu: one overview selector, five tile selectors and a growing set of bank
 * selectors, all tied to one strip group assigner. Choosing the overview or a tile loads that
 * selector's layer data into the assigner and refreshes the bank buttons. Choosing a bank moves
 * the assigner to that bank and closes the menu. Layer metadata arrives through a helper assigner
 * control that Load sets up. Each report is cached, matched to the configured channel tiles and
 * turned into layer and bank names on the tile selectors. A dispatcher timer keeps updating bank
 * buttons, and Banks is only walked through locked snapshot copies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.DisplayUtils;

namespace PRIRORA.LiveTabletBridge.MVVM
{
    public class LayerMenu : ContainerViewModel
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("LayerMenu");
        private readonly string m_instancePrefix;

        /// <summary>
        /// Layers per tile that are searched for metadata; layer index 0..5 is matched against
        /// LayerRegular 1..6.
        /// </summary>
        private int NumLayers = 6;

        /// <summary>
        /// Banks per layer; used both to split a flat bank number into layer and bank and to build
        /// each bank selector's id.
        /// </summary>
        private int NumBanks = 5;

        private bool m_layerMenuActive;

        /// <summary>
        /// Passed to StripAssigner.LoadMetaData on every overview or tile selection; changed only
        /// through UpdateMixMenuState.
        /// </summary>
        private bool m_isMixMenuActive;

        public LayerSelectionControlViewModel OverviewSelected { get; private set; }

        public List<LayerSelectionControlViewModel> TileSelected { get; private set; }

        /// <summary>
        /// Grows only through AddBank and is locked on every access; readers iterate over copies
        /// from GetCopyOfBanks.
        /// </summary>
        public List<BankSelectAssignerControlViewModel> Banks { get; private set; } =
            new List<BankSelectAssignerControlViewModel>();

        public StripGroupAssigner StripAssigner { get; private set; }

        /// <summary>
        /// Ids and names of the configured channel tiles, in config-store order; entry i is paired
        /// with TileSelected[i]. Null until first built, and empty if the store reports no channel
        /// tiles.
        /// </summary>
        private List<Tuple<int, string>> m_configuredChanTileIdAndNames;
        private AutoEventAssignerControl m_layerMetadataControl;
        /// <summary>
        /// Latest copy of the reported layer metadata; null until the first report, which makes
        /// every name lookup yield nothing.
        /// </summary>
        private List<LayerMetadata> m_layerMetadata;

        /// <summary>
        /// Checked on each tick; when true the tick unhooks its handler, stops the timer and drops
        /// it.
        /// </summary>
        private readonly bool m_stopTimer = false;
        private System.Windows.Threading.DispatcherTimer m_refreshTimer;

        public bool LayerMenuActive
        {
            get { return m_layerMenuActive; }
            private set
            {
                if (Equals(value, m_layerMenuActive)) return;
                m_layerMenuActive = value;
                OnPropertyChanged();
            }
        }

        private bool m_layersSelected;

        public bool LayersSelected
        {
            get { return m_layersSelected; }
            private set
            {
                if (Equals(value, m_layersSelected)) return;
                m_layersSelected = value;
                OnPropertyChanged();
            }
        }

        public LayerMenu(string instancePrefix)
        {
            m_instancePrefix = instancePrefix;
            // Shared by every selector: selection handlers load layer data into it and bank
            // buttons read their state back from it.
            StripAssigner =
                new StripGroupAssigner(instancePrefix,
                    AssignerRegularity.PerLayer, 12);

            // Only the overview passes OnLayerUpdated, so bank selectors are created only as the
            // overview's layer data grows; the tiles pass null.
            OverviewSelected = new LayerSelectionControlViewModel("Overview", OnOverviewSelected, AssignerRegularity.NotSet, OnLayerUpdated);
            TileSelected = new List<LayerSelectionControlViewModel>();
            // The list position of each tile selector is what pairs it with the configured channel
            // tile at the same position.
            TileSelected.Add(new LayerSelectionControlViewModel(LayerManager.s_userLayerMetadataName + " 256 ", OnTileSelected, AssignerRegularity.PerLayer, null));
            TileSelected.Add(new LayerSelectionControlViewModel(LayerManager.s_userLayerMetadataName + " 257 ", OnTileSelected, AssignerRegularity.PerLayer, null));
            TileSelected.Add(new LayerSelectionControlViewModel(LayerManager.s_userLayerMetadataName + " 258 ", OnTileSelected, AssignerRegularity.PerLayer, null));
            TileSelected.Add(new LayerSelectionControlViewModel(LayerManager.s_userLayerMetadataName + " 260 ", OnTileSelected, AssignerRegularity.PerLayer, null));
            TileSelected.Add(new LayerSelectionControlViewModel(LayerManager.s_userLayerMetadataName + " 261 ", OnTileSelected, AssignerRegularity.PerLayer, null));
            // Only the tile selectors are added as children here; the overview selector is not.
            foreach (LayerSelectionControlViewModel item in TileSelected)
            {
                AddChildren(item);
            }

            if (m_refreshTimer == null)
            {
                m_stopTimer = false;
                // Runs on the application dispatcher at Background priority, ticks at the meter
                // update interval and starts at once, so construction needs
                // System.Windows.Application.Current to exist.
                m_refreshTimer = new System.Windows.Threading.DispatcherTimer(
                    System.Windows.Threading.DispatcherPriority.Background,
                    System.Windows.Application.Current.Dispatcher)
                { Interval = new TimeSpan(0,0,0,0,(int)MeterSettings.MeterUpdateMs), IsEnabled = true };
                m_refreshTimer.Tick += s_refreshTimer_Tick;
            }
        }

        /// <summary>
        /// A snapshot taken under the lock lets callers iterate, and call back into this menu,
        /// while AddBank may append.
        /// </summary>
        private List<BankSelectAssignerControlViewModel> GetCopyOfBanks()
        {
            lock (Banks)
            {
                return new List<BankSelectAssignerControlViewModel>(Banks);
            }
        }

        private int GetNumberOfBanks()
        {
            lock (Banks)
            {
                return Banks.Count();
            }
        }

        public override void Load()
        {
            base.Load();
            // All tiles share one per-strip scope with regular 1; the index suffix keeps control
            // names distinct, for example prefix + "Tile0".
            var assignerScope = new AssignerScope
            {
                Regularity = AssignerRegularity.PerStrip,
                Regular = 1
            };
            for (int i = 0; i < TileSelected.Count; i++)
            {
                TileSelected[i].BuildAssignerControl(assignerScope, m_instancePrefix + "Tile" + i);
            }
            // Runs on every Load; ConfigureLayerMetaData itself prevents a second helper control
            // or a second subscription.
            ConfigureLayerMetaData();
        }

        private void s_refreshTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (m_stopTimer)
                {
                    m_refreshTimer.Tick -= s_refreshTimer_Tick;
                    m_refreshTimer.Stop();
                    m_refreshTimer = null;
                    return;
                }

                // Null entries are skipped rather than failing the whole tick.
                foreach (var bankSelect in GetCopyOfBanks())
                {
                    if (bankSelect != null)
                    {
                        bankSelect.UpdateBankButtons();
                    }
                }
            }
            catch (Exception are)
            {
                // The error is traced; it is rethrown only when the process is set to terminate on
                // unhandled exceptions, otherwise ticking continues.
                s_trace.TraceEvent(TraceEventType.Error, 0, "s_refreshTimer_Tick: Encountered exception: {0}", are);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }

        private void AddBank(int layerIndex, int bankIndex)
        {
            // Ids are 1-based across all layers: layer 2, bank 3 gives 2*5+3+1 = 14.
            var bankSelect = new BankSelectAssignerControlViewModel(
                (layerIndex*NumBanks)+bankIndex+1,
                m_instancePrefix,
                layerIndex,
                bankIndex,
                OnNewBankSelected);
            lock (Banks)
            {
                Banks.Add(bankSelect);
            }
            // AddChildren is called outside the lock so the lock is held only for the list change.
            AddChildren(bankSelect);
        }

        /// <summary>
        /// Every bank is told of the new selection first, then the assigner jumps there, the
        /// buttons reread its state and the menu closes.
        /// </summary>
        public void OnNewBankSelected(int layerIndex, int bankIndex)
        {
            foreach (var bank in GetCopyOfBanks())
            {
                bank.BankSelectionChanged(layerIndex, bankIndex);
            }
            StripAssigner.GoToBank(layerIndex, bankIndex);
            UpdateBankButtons();
            CloseLayerMenu();
        }

        public void OnLayerUpdated(List<LayerData> layerData)
        {

            // Only add banks we dont already have
            for (int i = GetNumberOfBanks(); i < layerData.Count*5; i++)
            {
                // The flat index splits as layer i/5 and bank i%5. With 10 banks and 3 layers, i
                // runs 10..14 and adds layer 2 banks 0..4; fewer layers later never remove banks.
                int layerIndex = i/NumBanks;
                int bankIndex = i%NumBanks;

                AddBank(layerIndex, bankIndex);
            }
        }

        /// <summary>
        /// Only stores the flag; it takes effect at the next overview or tile selection.
        /// </summary>
        public void UpdateMixMenuState(bool mixMenuActive)
        {
            m_isMixMenuActive = mixMenuActive;
        }

        /// <summary>
        /// Clears LayersSelected and every tile selection, then loads the overview's layer data
        /// into the strip assigner and refreshes the bank buttons.
        /// </summary>
        public void OnOverviewSelected(int tileIndex, List<LayerData> layerData)
        {
            LayersSelected = false;
            foreach (var tileSelect in TileSelected)
            {
                tileSelect.Selected = false;
            }

            StripAssigner.LoadMetaData(layerData, m_isMixMenuActive);
            StripAssigner.RefreshActive();
            UpdateBankButtons();
        }

        public void OnTileSelected(int tileIndex, List<LayerData> layerData)
        {
            // Pushes the bank and layer names with listener notification turned off for the layer
            // names.
            ApplyTileLayersToBanks(false);
            // Deselect the overview
            OverviewSelected.Selected = false;
            foreach (var tileSelect in TileSelected)
            {
                // Only the tile whose UniqueIndex equals tileIndex stays selected; the rest are
                // cleared.
                tileSelect.Selected = tileSelect.UniqueIndex == tileIndex;
            }
    
            StripAssigner.LoadMetaData(layerData, m_isMixMenuActive);
            StripAssigner.RefreshActive();
            UpdateBankButtons();

            // Builds the channel tile list on first use.
            if (m_configuredChanTileIdAndNames == null)
            {
                BuildTileLayersAndBanks();
            }

            // Names are applied only when at least as many channel tiles are configured as there
            // are tile selectors; with fewer, no tile is named.
            if (m_configuredChanTileIdAndNames != null && m_configuredChanTileIdAndNames.Count >= TileSelected.Count)
            {
                for (int index = 0; index < TileSelected.Count; index++)
                {
                    Tuple<int, string> tileItem = m_configuredChanTileIdAndNames[index];

                    for (int layerIndex = 0; layerIndex < NumLayers; layerIndex++)
                    {
                        // Nothing is looked up before any layer metadata has arrived, since there
                        // is no list yet.
                        var layerMetadata = tileItem != null && m_layerMetadata != null
                            ? m_layerMetadata.FirstOrDefault(l => l.TileId.Equals(tileItem.Item1) &&
                                                                  l.LayerRegular.Equals(layerIndex + 1))
                            : null;
                        // Layers with no matching metadata keep their current name.
                        if (layerMetadata != null)
                        {
                            TileSelected[index].SetLayerName(layerIndex, layerMetadata.LayerName, false);
                        }
                    }
                }
            }
        }

        public void ShowMainFaders()
        {

            // With no active layer metadata, the overview is pressed again and the first bank, if
            // there is one, is activated.
            if (StripAssigner.ActiveLayerMetaData == null)
            {
                //Check if layer overview selected
                OverviewSelected.SendPressRelease();
                // The first bank is read under the lock but activated outside it.
                BankSelectAssignerControlViewModel bankSelect = null;
                lock (Banks)
                {
                    if (Banks.Count > 0)
                    {
                        bankSelect = Banks[0];
                    }
                }
                if (bankSelect != null)
                {
                    bankSelect.ActivateThis();
                }
            }
            else
            {
                //Check if layer tile selected
                foreach (var tileSelect in TileSelected)
                {
                    // Pressing the selected tile again reloads its data; the return skips the
                    // overview fallback below.
                    if (tileSelect.Selected)
                    {
                        tileSelect.SendPressRelease();
                        StripAssigner.RefreshActive();
                        return;
                    }
                }

                //Select layer overview
                OverviewSelected.SendPressRelease();
                // No tile was selected, so the overview's data is reloaded and the buttons
                // refreshed.
                StripAssigner.RefreshActive();
                UpdateBankButtons();
            }
        }

        /// <summary>
        /// Each bank button rereads its state from the strip assigner.
        /// </summary>
        public void UpdateBankButtons()
        {
            foreach (var bankSelect in GetCopyOfBanks())
            {
                bankSelect.Update(StripAssigner);
            }
        }

        /// <summary>
        /// Sets up the meta data helper control, which reports the layer meta data as
        /// LayerMetadataValueEventArgs.
        /// </summary>
        private void ConfigureLayerMetaData()
        {
            // Guarded so that repeated Load calls create and assign the helper only once.
            if (m_layerMetadataControl == null)
            {
                m_layerMetadataControl = new AutoEventAssignerControl("LayerMetadata_HelperCtrl",
                    AssignerRegularity.PerAutomatic, 0, 0);
                m_layerMetadataControl.DisplayChanged += LayerMetadata_OnDisplayChanged;
                // Binds the helper to the console-wide LayerManager.Metadata function; its reports
                // then reach LayerMetadata_OnDisplayChanged, which is subscribed just above.
                Assigner.TheAssigner.AssignByName(m_layerMetadataControl, "LayerManager.Metadata", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
            }
        }

        /// <summary>
        /// Eventhandler for receiving layer meta data:
        /// Raised by the m_layerMetadataControl when it receives meta data.
        /// </summary>
        private void LayerMetadata_OnDisplayChanged(object sender, ValueEventArgs eventArgs)
        {
            // Other value event types are ignored and leave the cache unchanged.
            var valueEventArgs = eventArgs as LayerMetadataValueEventArgs;
            if (valueEventArgs != null)
            {
                // The metadata is copied so the cache does not share the event's list instance.
                m_layerMetadata = new List<LayerMetadata>(valueEventArgs.Metdata);
                BuildTileLayersAndBanks();
                // The tile list is built first because the apply step reads it; names are applied
                // with listeners notified.
                ApplyTileLayersToBanks();
            }
        }

        /// <summary>
        /// For each tile selector and each of the six layers, finds metadata by tile id and 1-based
        /// layer regular, sets every bank name, then the layer name; only the layer name call gets
        /// the notify flag.
        /// </summary>
        private void ApplyTileLayersToBanks(bool notifyListeners = true)
        {
     
            if (m_configuredChanTileIdAndNames == null)
            {
                BuildTileLayersAndBanks();
            }

            if (m_configuredChanTileIdAndNames != null && m_configuredChanTileIdAndNames.Count >= TileSelected.Count)
            {
                for (int tileIndex = 0; tileIndex < TileSelected.Count; tileIndex++)
                {
                    Tuple<int, string> tileItem = m_configuredChanTileIdAndNames[tileIndex];

                    for (int layerIndex = 0; layerIndex < NumLayers; layerIndex++)
                    {
                        var layerMetadata = tileItem != null && m_layerMetadata != null
                            ? m_layerMetadata.FirstOrDefault(l => l.TileId.Equals(tileItem.Item1) &&
                                                                  l.LayerRegular.Equals(layerIndex + 1))
                            : null;

                        if (layerMetadata != null)
                        {
                            for (int bankIndex = 0; bankIndex < layerMetadata.Banks.Count; bankIndex++)
                            {
                                TileSelected[tileIndex].SetBankName(layerIndex, bankIndex, layerMetadata.Banks[bankIndex].BankName);
                            }
                            TileSelected[tileIndex].SetLayerName(layerIndex, layerMetadata.LayerName, notifyListeners);
                        }
                    }
                }
            }
        }

        private void BuildTileLayersAndBanks()
        {
            // Filled only while empty, so an empty config result is retried on the next call.
            if (m_configuredChanTileIdAndNames == null)
            {
                m_configuredChanTileIdAndNames = new List<Tuple<int, string>>();
            }

            if (m_configuredChanTileIdAndNames.Count == 0)
            {
                var tileConfigs = ConsoleHardwareConfigStore.GetTileConfigs();
                // Only channel tile types are kept, in the order the store returns them.
                var channelTileConfigs = tileConfigs.Where(tile => tile.TileType.IsChannelTileType());

                foreach (TileConfig channelTileConfig in channelTileConfigs)
                {
                    m_configuredChanTileIdAndNames.Add(new Tuple<int, string>(channelTileConfig.Id,
                        channelTileConfig.Name));
                }
            }
        }

        /// <summary>
        /// Clears every selection flag without touching the strip assigner or the bank buttons.
        /// </summary>
        public void ResetLayerMenuFlags()
        {
            OverviewSelected.Selected = false;
            foreach (var tileSelect in TileSelected)
            {
                tileSelect.Selected = false;
            }
        }

        #region IHandleButtonInput
        [System.Reflection.Obfuscation(Exclude = true)]
        public void NextLayer()
        {
            // Moves the assigner one layer on, then lets each bank button reread its state.
            StripAssigner.GoToNextLayer();
            foreach (var bankSelect in GetCopyOfBanks())
            {
                bankSelect.Update(StripAssigner);
            }
        }
        [System.Reflection.Obfuscation(Exclude = true)]
        public void PrevLayer()
        {
            // Same as NextLayer, but moves the assigner one layer back.
            StripAssigner.GoToPrevLayer();
            foreach (var bankSelect in GetCopyOfBanks())
            {
                bankSelect.Update(StripAssigner);
            }
        }
        [System.Reflection.Obfuscation(Exclude = true)]
        public void ShowLayersMenu()
        {
            // When the menu is already open this stays false, so the tile branch below always
            // runs.
            bool wasOverviewSelectedAndMenuClosed = false;

            if (!LayerMenuActive)
            {
                // if the menu isn't open then determine if the overview is selected.  This is what we'll jump back to when we close the menu
                wasOverviewSelectedAndMenuClosed = OverviewSelected.Selected;
            }

            LayerMenuActive = true;

            // If the menu was closed but we were coming from the overview, we don't switch to panning layout... instead we go back to overview layout,
            // which happens automatically with binder.  Therefore, its only if we were on a bank layout that we need to watch this flag.
            if (!wasOverviewSelectedAndMenuClosed)
            {
                if (!LayersSelected)
                {
                    LayersSelected = true;
                }

                foreach (var tileSelect in TileSelected)
                {
                    if (tileSelect.Selected)
                    {
                        tileSelect.SendPressRelease();
                        return;
                    }
                }

                // No tile was selected, so the first one is pressed; the constructor always adds
                // five, so index 0 exists.
                TileSelected[0].SendPressRelease();
            }
        }

        public void CloseLayerMenu()
        {
            // Clears both flags before telling the assigner the layer view closed, then refreshes
            // the bank buttons; OnNewBankSelected ends here.
            LayerMenuActive = false;
            LayersSelected = false;
            StripAssigner.LayerViewClosed();
            UpdateBankButtons();
        }
        #endregion
    }
}
