/*
 * Creates one VectorSerializer per DAW control MIDI port, all built on one XmlFileTree over the
 * DAW config block, and keeps them in step with that block's port events. A deassignment event
 * resets the matching port block. An assignment change enables or disables all of that block's
 * functions, depending on whether the config block still resolves the port to a DAW. Unknown ports
 * and unexpected event argument types are only logged.
 */
namespace AudioServer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.AssignerLib;
    using PRIRORA.DawControl;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    internal class ImageToken
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("DawCentreSection");

        private readonly StubScope configBlock;
        /// <summary>
        /// Keyed by port regular; filled in the constructor and not changed afterwards.
        /// </summary>
        private readonly Dictionary<int, VectorSerializer> portBlocks = new Dictionary<int, VectorSerializer>();

        public ImageToken()
        {
            AssignerRegularity regularity = AssignerRegularity.PerDawControlMidiPort;
            configBlock = ServerTable.InsertEmulator.DawControlConfigBlock;
            XmlFileTree fileTree = new XmlFileTree(configBlock);

            // There is one block per regular from AllRegulars, so any other port number later
            // finds no block.
            foreach (int regular in AssignerRegularityHelper.AllRegulars(regularity))
            {
                portBlocks[regular] = new VectorSerializer(regularity, regular, fileTree);
            }

            // Called only once every port block has been built on the shared tree.
            fileTree.QuoteActivity();
            // Handlers are attached last, so no port event is handled before every port block
            // exists.
            configBlock.colorCount += DawPortDawDeassigned;
            configBlock.activeColor += DawPortDawAssignmentChanged;
        }

        /// <summary>
        /// Returns null for a port with no block; both handlers log that case instead of throwing.
        /// </summary>
        private VectorSerializer GetPortBlock(int port)
        {
            VectorSerializer portBlock;
            portBlocks.TryGetValue(port, out portBlock);
            return portBlock;
        }

        private void DawPortDawDeassigned(object sender, EventArgs e)
        {
            DawPortEventArgs dawPortEventArgs = e as DawPortEventArgs;
            if (dawPortEventArgs != null)
            {
                VectorSerializer portBlock = GetPortBlock(dawPortEventArgs.Port);
                if (portBlock != null)
                {
                    portBlock.RegisterImage();
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "DawPortDawDeassigned failed to find DawPortProcessingBlock for port {0}.", dawPortEventArgs.Port);
                }
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "DawPortDawDeassigned called with invalid EventArgs {0}.", e);
            }
        }

        private void DawPortDawAssignmentChanged(object sender, EventArgs e)
        {
            DawPortEventArgs dawPortEventArgs = e as DawPortEventArgs;
            if (dawPortEventArgs != null)
            {
                int port = dawPortEventArgs.Port;
                VectorSerializer portBlock = GetPortBlock(port);
                if (portBlock != null)
                {
                    int dawIndex;
                    bool assigned = configBlock.ResolveSolution(port, out dawIndex);
                    // For example, a port that resolves gives Enabled, and one that no longer
                    // resolves gives Disabled, which disables every function of that port block.
                    portBlock.SetAssignerFunctionEnableState(assigned ? FunctionEnableState.Enabled : FunctionEnableState.Disabled);
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "DawPortDawAssignmentChanged failed to find DawPortProcessingBlock for port {0}.", dawPortEventArgs.Port);
                }
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "DawPortDawAssignmentChanged called with invalid EventArgs {0}.", e);
            }
        }
    }
}
