/*
 * Keeps one output bay's selected-layer-bank control assigned to a function that matches the
 * current app network mode. The constructor subscribes to mode changes and then runs the handler
 * once, so the assignment is set up right away. Mode changes and tile updates each store their
 * input and then call ResolvePartition. ResolvePartition computes the function source and either
 * assigns a LayerBankSetting function through ShowAssembly or assigns the assigner's NoFunction id
 * to the control.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.SettingsViewer;
using System;
using System.Diagnostics;

namespace GraphicsAssigner
{
    class FileServiceGroupAttribute
    {
        /// <summary>
        /// Bay number the control lives on; fixed for the instance and used in trace messages.
        /// </summary>
        readonly int generatorList;
        /// <summary>
        /// Parameters in every method share this field's name, so each use is qualified with the
        /// class name.
        /// </summary>
        private static readonly SeverityTraceSource handlerCount = new SeverityTraceSource("LayerBankFunctionSwapper", SourceLevels.Information);
        /// <summary>
        /// Control on regular generatorList that each assignment targets.
        /// </summary>
        private readonly ControlId propStoreLength;
        private AppNetworkMode rootUri;
        /// <summary>
        /// Function source computed by ResolvePartition: the connection index or 1, plus 1000 in
        /// UHD mode.
        /// </summary>
        private int lockList;
        /// <summary>
        /// Regular of the function to assign; starts as the bay number and is replaced by the bay
        /// regular found for a tile.
        /// </summary>
        private int namesHeader;
        /// <summary>
        /// Connection index from the last non-null mode data; null until then, so ResolvePartition
        /// falls back to source 1.
        /// </summary>
        private int? captionPosition;

        public FileServiceGroupAttribute(int handlerCount)
        {
            this.generatorList = handlerCount;
            namesHeader = handlerCount;
            propStoreLength = new ControlId("SelectedLayerBankCtrl", AssignerRegularity.OutputBayAssigner, generatorList, 0);
            // Subscribing before the direct call keeps the assignment current on later mode
            // changes, while the direct call handles the mode already set.
            AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ValueChanged += AllocateXmlFile;
            AllocateXmlFile(this, EventArgs.Empty);
        }

        private void AllocateXmlFile(object handlerCount, EventArgs generatorList)
        {
            var keyLength = AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ModeDataValue;
            // The cast to object makes this a plain reference null check; null mode data leaves
            // the stored mode, index and assignment unchanged.
            if ((object)keyLength != null)
            {
                this.captionPosition = keyLength.ConnectionIndex;
                this.rootUri = keyLength.Mode;
                FileServiceGroupAttribute.handlerCount.TraceEvent(TraceEventType.Information, 0, "Set AppMode to {0} for bay {1}. Server function index is {2}", keyLength.Mode, this.generatorList, this.lockList);
                ResolvePartition();
            }
        }

        public void ShowActivator(int handlerCount)
        {
            var chunkLength = ConsoleHardwareConfigStore.GetBayRegularFromTileId(handlerCount);
            // A tile with no known bay regular is logged and ignored, so the current assignment
            // stays in place.
            if (!chunkLength.HasValue)
            {
                FileServiceGroupAttribute.handlerCount.TraceEvent(TraceEventType.Error, 0, "LayerBankFunctionSwapper: Cannot create for tile with ID 0x{0:x4} as cannot find bay regular!", handlerCount);
                return;
            }

            FileServiceGroupAttribute.handlerCount.TraceEvent(TraceEventType.Verbose, 0, string.Format("UpdateTileId bay {0} is assigning {1}", this.generatorList, chunkLength.Value));
            this.namesHeader = chunkLength.Value;
            ResolvePartition();
        }

        private void ResolvePartition()
        {
            // Recomputed from captionPosition on every call, so the UHD offset below is added only
            // once per resolution.
            this.lockList = this.captionPosition ?? 1; // default to source 1 as allows us to play with the functions
            if (this.rootUri == AppNetworkMode.Mode1080P)
            {
                ShowAssembly(new FunctionId("LayerBankSetting", AssignerRegularity.OutputBayAssigner, this.namesHeader, this.lockList));
            }
            else if (this.rootUri == AppNetworkMode.UltraHdMode)
            {
                // UHD functions are duplicated in the product, offset function by 1000 and keep source link same
                this.lockList += 1000;
                // For example, connection index 3 gives source 1003, and with no index yet the
                // source is 1001.
                ShowAssembly(new FunctionId("LayerBankSetting", AssignerRegularity.OutputBayAssigner, this.namesHeader, this.lockList));
            }
            else
            {
                // Any other mode unassigns the control by giving it the assigner's NoFunction id.
                Assigner.TheAssigner.AssignById(propStoreLength, AssignerControlLocation.ThisRegular, Assigner.TheAssigner.NoFunction.Id, AssignerFunctionLocation.ThisRegular);
            }
        }

        private void ShowAssembly(FunctionId handlerCount)
        {
            FileServiceGroupAttribute.handlerCount.TraceEvent(TraceEventType.Verbose, 0, string.Format("Assigning LayerBankSetting regular {0}, to {1} regular {2}", handlerCount.Regular, propStoreLength.Name, this.generatorList));
            // The control is located with ThisRegular and the function with OtherRegularity. The
            // NoFunction assignment in ResolvePartition uses ThisRegular for both.
            Assigner.TheAssigner.AssignById(propStoreLength, AssignerControlLocation.ThisRegular, handlerCount, AssignerFunctionLocation.OtherRegularity);
        }
    }
}
