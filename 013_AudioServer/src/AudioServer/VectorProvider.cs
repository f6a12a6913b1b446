/*
 * Builds one ImageOptions block for each regular of the DawCentreSectionSelectionControl
 * regularity, keyed by regular, and all blocks share one ReferenceFactory over the DAW control
 * config block. It then listens to two events on that config. On urlInitialized, the block for the
 * reported port is cleared with CleanMemory. On lineCount, the port's assignment is re-read
 * through DisableAssistant, and the block is enabled or disabled to match. If the event args are
 * not DawPortEventArgs, or no block exists for the port, an error is logged and nothing else
 * happens.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AudioServer.IO;
using PRIRORA.DawControl;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    internal class VectorProvider
    {
        private readonly ActivityStream _dawControlConfig;
        private readonly Dictionary<int, ImageOptions> _vectorFunctions;
        public VectorProvider()
        {
            _vectorFunctions = [];
            AssignerRegularity regularity = AssignerRegularity.DawCentreSectionSelectionControl;
            _dawControlConfig = GroupFactory.RemoveTeltanex.DawControlConfigBlock;
            ReferenceFactory referenceFactory = new ReferenceFactory(_dawControlConfig);
            int[] regulars = AssignerRegularityHelper.AllRegulars(regularity);
            foreach (int regular in regulars)
            {
                _vectorFunctions[regular] = new ImageOptions(regularity, regular, referenceFactory);
            }
            // SaveReference runs once, after every block has been built with the shared factory.
            referenceFactory.SaveReference();
            // The handlers are attached last, so no handler runs before the dictionary is filled.
            _dawControlConfig.urlInitialized += OnDawDeassigned;
            _dawControlConfig.lineCount += OnDawAssignmentChanged;
        }

        private static readonly SeverityTraceSource logger =
            new SeverityTraceSource("DawCentreSection");

        private ImageOptions FindPortBlock(int port)
        {
            // TryGetValue leaves temp null for an unknown port, and both handlers treat that as a
            // failed lookup.
            _vectorFunctions.TryGetValue(port, out ImageOptions temp);
            return temp;
        }

        private void OnDawDeassigned(object sender, EventArgs e)
        {
            DawPortEventArgs dawPortEventArgs = e as DawPortEventArgs;
            if (dawPortEventArgs != null)
            {
                ImageOptions eGroup = FindPortBlock(dawPortEventArgs.Port);
                if (eGroup != null)
                {
                    eGroup.CleanMemory();
                    return;
                }
                logger.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DawPortDawDeassigned failed to find DawPortProcessingBlock for port {0}.", dawPortEventArgs.Port);
                return;
            }
            logger.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DawPortDawDeassigned called with invalid EventArgs {0}.", e);
        }

        private void OnDawAssignmentChanged(object sender, EventArgs e)
        {
            DawPortEventArgs dawPortEventArgs = e as DawPortEventArgs;
            if (dawPortEventArgs != null)
            {
                int daw = dawPortEventArgs.Port;
                ImageOptions eGroup = FindPortBlock(daw);
                if (eGroup != null)
                {
                    // The bool result picks the state: true enables the block and false disables
                    // it, and the out value is discarded.
                    bool isAssigned = _dawControlConfig.DisableAssistant(daw, out _);
                    eGroup.ViewQueue(isAssigned ? PRIRORA.AssignerLib.FunctionEnableState.Enable : PRIRORA.AssignerLib.FunctionEnableState.Disable);
                    return;
                }
                logger.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DawPortDawAssignmentChanged failed to find DawPortProcessingBlock for port {0}.", dawPortEventArgs.Port);
                return;
            }
            logger.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "DawPortDawAssignmentChanged called with invalid EventArgs {0}.", e);
        }
    }
}
