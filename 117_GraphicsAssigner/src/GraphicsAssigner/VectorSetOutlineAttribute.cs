using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace GraphicsAssigner
{
    /// <summary>
    /// A class that swaps over the appropriate layer bank to control depending on the current
    /// app mode.  Used to swap between XR Waves and User Wave when in HD mode.
    /// </summary>
    class VectorSetOutlineAttribute
    {
        // For tracing
        static readonly SeverityTraceSource DecoratorTrace = new SeverityTraceSource("LayerBankFunctionSwapper", SourceLevels.Information);
        /// <summary>
        /// Control this class assigns to; its bay regular stays fixed at the constructor's bay even
        /// when the tile changes.
        /// </summary>
        private readonly ControlId _selectedLayerBank;

        private readonly int _bay; // Whitebox bay regular
        private AppNetworkMode _appNetworkMode;
        private int _functionServerIndex;
        /// <summary>
        /// Bay regular used in the function id; starts as the constructor's bay and is replaced by
        /// the tile's bay regular in BuildMethod.
        /// </summary>
        private int _layerBankIndex;

        /// <summary>
        /// Stays null until mode data arrives, so EditTextFile then falls back to connection index
        /// 1.
        /// </summary>
        private int? _strokeUserData;    // Connection index of the app mode

        public VectorSetOutlineAttribute(int bay)
        {
            _bay = bay;
            _layerBankIndex = bay;
            _selectedLayerBank = new ControlId("SelectedLayerBankCtrl", AssignerRegularity.Bay, _bay);
            AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ValueChanged += AppModeChanged;
            // Run once straight away so the control is assigned from the current mode without
            // waiting for the first change event.
            AppModeChanged(this, EventArgs.Empty);
        }


        /// <summary>
        /// Event handler for app mode change
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        void AppModeChanged(object sender, EventArgs e)
        {
            var modeData = AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ModeDataValue;

            // If data is missing, don't set the app mode
            if (modeData == null) return;

            // Remember the connection index
            _strokeUserData = modeData.ConnectionIndex;
            // Remember the app mode
            _appNetworkMode = modeData.Mode;

            // _functionServerIndex here is still the value from the previous assignment, because
            // EditTextFile recomputes it only after this trace.
            DecoratorTrace.TraceEvent(TraceEventType.Information, 0,
                                        "Set AppMode to {0} for bay {1}. Server function index is {2}",
                                        modeData.Mode, _bay, _functionServerIndex);

            // Update the assignment based on the new info
            EditTextFile();
        }

        /// <summary>
        /// Change the Layer Bank decision depending on the bay regular of the given tile.
        /// </summary>
        /// <param name="tileId">Tile ID.</param>
        public void BuildMethod(int tileId)
        {
            // If the bay regular cannot be found, leave the assignment as it is.
            int? whiteboxBayRegular = ConsoleHardwareConfigStore.GetBayRegularFromTileId(tileId);
            // An unknown tile keeps the previous bay regular and assignment.
            if (whiteboxBayRegular == null)
            {
                DecoratorTrace.TraceEvent(TraceEventType.Error, 0,
                                 "LayerBankFunctionSwapper: Cannot create for tile with ID 0x{0:x4} as cannot find bay regular!", tileId);
                return;
            }

            DecoratorTrace.TraceEvent(TraceEventType.Verbose, 0, string.Format("UpdateTileId bay {0} is assigning {1}", _bay, whiteboxBayRegular.Value));

            // Set the new whitebox
            _layerBankIndex = whiteboxBayRegular.Value;

            EditTextFile();
        }

        /// <summary>
        /// Assign the layer bank function for the current app mode
        /// </summary>
        private void EditTextFile()
        {
            // Recomputed from the connection index on every call, so the HD offset below is added
            // exactly once and never accumulates.
            _functionServerIndex = _strokeUserData ?? 1;

            // With no mode data received yet, _appNetworkMode is the enum's default value, so the
            // branch taken depends on that default.
            if (_appNetworkMode == AppNetworkMode.Sd)
            {
                // For SD mode, assign the User Wave
                DetachDirectory(
                    new FunctionId("LayerBankSetting", AssignerRegularity.Bay,
                                                     _layerBankIndex, _functionServerIndex));
            }
            else if (_appNetworkMode == AppNetworkMode.Hd)
            {
                // HD mode requires the XR Waves, index 1000 bigger than User Wave
                _functionServerIndex += 1000;
                // For example, connection index 2 selects regular 1002 in HD and 2 in SD.
                DetachDirectory(new FunctionId("LayerBankSetting", AssignerRegularity.Bay,
                                                    _layerBankIndex, _functionServerIndex));
            }
            else
            {
                // if not SD or HD, reset the function
                Assigner.TheAssigner.AssignById(_selectedLayerBank,
                    AssignerControlLocation.Console1, Assigner.TheAssigner.NoFunction.Id, AssignerFunctionLocation.Server);
            }
        }

        /// <summary>
        /// Assign the given FUNCTION to the selected layer bank control
        /// </summary>
        /// <param name="function">Function id for the function to assign to the selected layer bank control</param>
        void DetachDirectory (FunctionId function)
        {
            DecoratorTrace.TraceEvent(TraceEventType.Verbose, 0,
                                      string.Format("Assigning LayerBankSetting regular {0}, to {1} regular {2}",
                                                    function.Regular, _selectedLayerBank.Name, _bay));

            // The function is looked up at Console2 while the control sits on Console1.
            Assigner.TheAssigner.AssignById(_selectedLayerBank,
                AssignerControlLocation.Console1, function, AssignerFunctionLocation.Console2);
        }
    }
}
