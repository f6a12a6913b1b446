using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AssignerLib.Functions;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.SettingsViewer;
using System;

namespace GraphicsAssigner
{
    /******************************************************************/
    /// <summary>
    /// BankSettingswapFUNCTION determines the mode that the Surble 
    /// on the relevant mixer should be using, and assigns the 
    /// relevant LayerBankSetting function to the Surble to achieve this.
    /// No other FUNCTIONs are aware of the graphical mode of the 
    /// Surble, but they can query the bank mode provider to find out 
    /// what mode the Surble has been assigned, and act appropriately.
    /// </summary>
    internal class EmulatorContextActivityService
    {
        /// <summary>
        /// Logs Information and above, so the Verbose assignment traces below are filtered out by
        /// default.
        /// </summary>
        private static readonly
            SeverityTraceSource categoryHeader =
                new SeverityTraceSource("LayerBankFunctionSwapper",
                    System.Diagnostics.SourceLevels.Information);

        private readonly int containerInstance;

        private readonly ControlId logCount;

        private AppNetworkMode versionAvailable;

        //Server index of active mode
        private int managerList;
        private int dataInitialized;

        public EmulatorContextActivityService(int categoryHeader)
        {
            containerInstance = categoryHeader;
            // The tile ID starts equal to the bay ID until DeployDockingPane replaces it.
            dataInitialized = categoryHeader; //Bay ID is same as tile ID    
            this.logCount = new ControlId("SelectedLayerBankCtrl", AssignerRegularity.Master, this.containerInstance, 0);

            // The handler is never removed, so the settings viewer keeps this instance alive and
            // calls it on every mode change.
            AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ValueChanged += QuoteOptions;

            // This is called once immediately, so the current mode is applied at construction
            // rather than on the first change.
            QuoteOptions(this, EventArgs.Empty);
        }

        /// <summary>
        /// (Re)gets the mode from config settings.
        /// </summary>
        /// <param name="categoryHeader"> </param>
        /// <param name="containerInstance"> </param>
        private void QuoteOptions(object categoryHeader, EventArgs containerInstance)
        {
            AppNetworkModeValueEventArgs b =
                AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ModeDataValue;
            // Null mode data leaves the previous mode and index unchanged and skips reassignment.
            if (b != null)
            {
                // When the settings give no connection index, 1 is used.
                managerList = b.ConnectionIndex.HasValue
                    ? b.ConnectionIndex.Value
                    : 1; // Always 1 unless specified
                versionAvailable = b.Mode;
                EmulatorContextActivityService.categoryHeader.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                    "Set AppMode to {0} for bay {1}. Server function index is {2}", b.Mode, this.containerInstance,
                    managerList);
                IncreaseWindow();
            }
        }

        /// <summary>
        /// Updates tile ID and calls the method that assigns the mode.
        /// </summary>
        /// <param name="categoryHeader"> new TileId</param>
        public void DeployDockingPane(int categoryHeader)
        {
            int? containerInstance = ConsoleHardwareConfigStore.GetBayRegularFromTileId(categoryHeader);

            // When the tile has no bay regular, an error is logged and the previous tile ID and
            // assignment are kept.
            if (!containerInstance.HasValue)
            {
                EmulatorContextActivityService.categoryHeader.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "LayerBankFunctionSwapper: Cannot create for tile with ID 0x{0:x4} as cannot find bay regular!",
                    categoryHeader);
            }
            else
            {
                EmulatorContextActivityService.categoryHeader.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                    $"UpdateTileId bay {this.containerInstance} is assigning {containerInstance.Value}");
                // Reassignment follows at once, so the new tile takes the current mode.
                dataInitialized
                    = containerInstance.Value; //Bay ID is same as tile ID    
                IncreaseWindow();
            }
        }

        /// <summary>
        /// Performs the actual assigning based on the current mode.
        /// </summary>
        private void IncreaseWindow()
        {
            // Only OneSink and NoGraphics assign a bank function. Every other mode clears the
            // control.
            if (versionAvailable == AppNetworkMode.OneSink)
            {
                InsertTeltanex(new FunctionId("LayerBankSetting", AssignerRegularity.Master, dataInitialized,
                    managerList));
            }
            else if (versionAvailable == AppNetworkMode.NoGraphics)
            {
                //This literally is a special case of 1 sink, there's a bit of faff on the surble but whatever
                InsertTeltanex(new FunctionId("LayerBankSetting", AssignerRegularity.Master, dataInitialized,
                    managerList + 1000));
            }
            else
            {
                // Assigning NoFunction unplaces whatever bank function was on the control before.
                Assigner.TheAssigner.AssignById(this.logCount, AssignerControlLocation.Unplaced,
                    Assigner.TheAssigner.NoFunction.Id, AssignerFunctionLocation.Unplaced);
            }
        }

        private void InsertTeltanex(FunctionId categoryHeader)
        {
            EmulatorContextActivityService.categoryHeader.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                $"Assigning LayerBankSetting regular {categoryHeader.Regular}, to {this.logCount.Name} regular {containerInstance}");
            Assigner.TheAssigner.AssignById(this.logCount, AssignerControlLocation.Unplaced, categoryHeader,
                AssignerFunctionLocation.Placed);
        }
    }
}
