/*
 * Keeps one bay's layer bank control assigned to a function chosen by the app network mode. The
 * constructor subscribes to the mode setting and applies it at once. ConnectDatabase replaces the
 * bay regular found from a tile id and applies it again. Both paths end in AppModeSettingsChanged,
 * which builds the function from the stored mode, bay regular and server function index.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib.GroupHelpers;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using System;
using System.Diagnostics;

namespace GraphicsAssigner
{
    class CommandEventArgsEditorSerializer
    {
        readonly static SeverityTraceSource Tracer = new SeverityTraceSource("LayerBankFunctionSwapper", SourceLevels.Information);

        readonly ControlId LayerBankControlId;

        AppNetworkMode Mode;

        readonly int Bay;

        int FunctionRegular;

        int BayRegular;

        int? ServerFunctionIndex;

        public CommandEventArgsEditorSerializer(int position)
        {
            Bay = position;
            BayRegular = position;

            // The control id always uses the constructor position, even after ConnectDatabase
            // changes BayRegular, so only the function's bay follows the tile.
            LayerBankControlId = new ControlId("SelectedLayerBankCtrl", AssignerRegularity.Fixed, Bay, 0);

            AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ValueChanged += new EventHandler(SettingsViewer_AppModeValueChanged);

            // Calling the handler directly applies the current mode now instead of waiting for the
            // first change.
            SettingsViewer_AppModeValueChanged(this, EventArgs.Empty);
        }

        private void SettingsViewer_AppModeValueChanged(object sender, EventArgs e)
        {
            AppNetworkModeValueEventArgs args = AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ModeDataValue;

            // With null mode data the previous mode and index stay as they were and nothing is
            // assigned.
            if (args != null)
            {
                ServerFunctionIndex = args.ConnectionIndex;
                Mode = args.Mode;

                Tracer.TraceEvent(TraceEventType.Information, 0, "Set AppMode to {0} for bay {1}. Server function index is {2}",
                                                              args.Mode, Bay, ServerFunctionIndex);

                AppModeSettingsChanged();
            }
        }

        public void ConnectDatabase(int id)
        {
            int? bayRegular = ConsoleHardwareConfigStore.GetBayRegularFromTileId(id);

            // For an unknown tile, BayRegular keeps its previous value, which is the constructor
            // position until a lookup succeeds.
            if (!bayRegular.HasValue)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, 
                    "LayerBankFunctionSwapper: Cannot create for tile with ID 0x{0:x4} as cannot find bay regular!", id);
                return;
            }

            Tracer.TraceEvent(TraceEventType.Verbose, 0,
                string.Format("UpdateTileId bay {0} is assigning {1}", Bay, bayRegular.Value));

            BayRegular = bayRegular.Value;

            AppModeSettingsChanged();
        }

        private void AppModeSettingsChanged()
        {
            // A missing server index falls back to 1; for example, index 3 in Overbuild mode gives
            // regular 1003.
            FunctionRegular = ServerFunctionIndex ?? 1;

            if (Mode == AppNetworkMode.Normal)
            {
                AssignLayerBankSetting(new FunctionId("LayerBankSetting", AssignerRegularity.Fixed, BayRegular, FunctionRegular));
            }
            else if (Mode == AppNetworkMode.Overbuild)
            {
                FunctionRegular += 1000;
                AssignLayerBankSetting(new FunctionId("LayerBankSetting", AssignerRegularity.Fixed, BayRegular, FunctionRegular));
            }
            else
            {
                // Any other mode clears the control by assigning the assigner's no-function with
                // the Default location rather than Replace.
                Assigner.TheAssigner.AssignById(LayerBankControlId, AssignerControlLocation.FirstFunction, Assigner.TheAssigner.NoFunction.Id, AssignerFunctionLocation.Default);
            }
        }

        private void AssignLayerBankSetting(FunctionId fid)
        {
            Tracer.TraceEvent(TraceEventType.Verbose, 0, 
                string.Format("Assigning LayerBankSetting regular {0}, to {1} regular {2}", fid.Regular, LayerBankControlId.Name, Bay));

            Assigner.TheAssigner.AssignById(LayerBankControlId, AssignerControlLocation.FirstFunction, fid, AssignerFunctionLocation.Replace);
        }
    }
}
