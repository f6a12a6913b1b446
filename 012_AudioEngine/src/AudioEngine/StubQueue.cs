/*
 * Keeps an HC device status for each Blacklight port and updates it from the DSP push under code
 * 88. The constructor builds the port index list and count, creates a default PageSerializer for
 * every index, then registers OnHcStatusReceived. Each accepted message carries a port count
 * followed by a device type and a raw sample rate per port, read in portIndices order. When a
 * port's stored values change, childContainer is raised with that port index; NavigateLine lets
 * clients read the current status.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioEngine
{
    /// <summary>
    /// Tracks the HC PSM devices status (HC type and PSMs and sample rate)
    /// </summary>
    internal class StubQueue
    {
        private readonly Dictionary<int, PageSerializer> hcDeviceStatuses;
        private readonly DspConnections hcPsmStatus;
        private readonly int[] portIndices;
        private readonly int numPorts;

        public StubQueue(DspConnections dspConnections)
        {
            // portIndices and numPorts come from separate helper calls; the handler checks the
            // reported count against numPorts but reads one pair per entry of portIndices, so the
            // two must agree.
            portIndices = AssignerRegularityHelper.AllRegulars((AssignerRegularity)42).ToArray();
            numPorts = AssignerRegularityHelper.NumRegulars((AssignerRegularity)42);
            
            hcDeviceStatuses = new Dictionary<int, PageSerializer>();
            // Must run after portIndices is set and before registration, so every port has an
            // entry by the time a push arrives.
            InitializeDeviceStatuses();

            hcPsmStatus = dspConnections;
            hcPsmStatus.ReduceIcon(88, OnHcStatusReceived);
        }

        private static readonly SeverityTraceSource traceSource =
                new SeverityTraceSource("HcDeviceStatusPushHandler", SourceLevels.Verbose);

        /// <summary>
        /// Make new HC device status available to clients
        /// </summary>
        public event System.EventHandler<IntValueEventArgs> childContainer;

        /// <summary>
        /// Gets the HC device status, using 1-based indexing
        /// </summary>
        /// <param name="hcIndex">The HC device index, starting at 1</param>
        /// <returns>The device status</returns>
        public PageSerializer NavigateLine(int hcIndex)
        {
            PageSerializer device;
            // Keys are exactly the values in portIndices; any other index returns null.
            if (hcDeviceStatuses.TryGetValue(hcIndex, out device))
            {
                return device;
            }

            return null;
        }

        private void OnHcStatusReceived(TemplateScope message)
        {
            if (!hcPsmStatus.MessageSourceIsActiveConnection(message.ReduceIcon))
            {
                return;
            }

            // A count mismatch drops the whole message: for example, 3 reported ports against 4
            // expected leaves every stored status unchanged.
            if ((uint) message.NavigateClient() != numPorts)
            {
                traceSource.TraceEvent(TraceEventType.Error,
                    0,
                    "Mismatch between number of Blacklight ports reported by the OCP and the number of ports expected.");
                return;
            }

            foreach (int idx in portIndices)
            {
                uint rawDeviceType = message.NavigateClient();
                AssistantService hcDeviceType = ToHcDeviceType(rawDeviceType);
                uint rawSampleRate = message.NavigateClient();

                traceSource.TraceEvent(TraceEventType.Verbose,
                    0,
                    string.Format("Received HC device type message code {0} " +
                                  "which translates to HcDeviceType {1} for card {2}", rawDeviceType, hcDeviceType, idx));

                PageSerializer hcDeviceStatus;
                bool found = hcDeviceStatuses.TryGetValue(idx, out hcDeviceStatus);
                // Both values are read before the lookup, which keeps the stream aligned for the
                // next port; because of the short-circuit, ToSampleRate and its logging run only
                // for ports that have an entry.
                if (found && hcDeviceStatus.ReplaceControl(hcDeviceType, ToSampleRate((int) rawSampleRate, idx)))
                {
                    RaiseStatusChanged(idx);
                }
            }
        }

        private void InitializeDeviceStatuses()
        {
            foreach (int idx in portIndices)
            {
                hcDeviceStatuses[idx] = new PageSerializer(
                    AssistantService.activeManager, 
                    new PathConverter());
            }
        }

        private AssistantService ToHcDeviceType(uint rawDeviceType)
        {
            // Raw codes 4 and 8 map to bridge types only when
            // Options.Options.SupportsBlacklightBridge is set; those codes without it, and any
            // code not listed such as 3, fall back to activeManager.
            switch (rawDeviceType)
            {
                case 0:
                    return AssistantService.activeManager;

                case 1:
                    return AssistantService.wrapperSet;

                case 2:
                    return AssistantService.outputDisposed;

                case 4:
                    if (Options.Options.SupportsBlacklightBridge)
                    {
                        return AssistantService.optionsCollection;
                    }
                    return AssistantService.activeManager;

                case 8:
                    if (Options.Options.SupportsBlacklightBridge)
                    {
                        return AssistantService.windowHeader;
                    }
                    return AssistantService.activeManager;
            }
            return AssistantService.activeManager;
        }

        private static SampleRate ToSampleRate(int rawSampleRate, int port)
        {
            SampleRate sampleRate;
            if (!((DockingPaneToken)rawSampleRate).DisconnectNetwork(out sampleRate))
            {
                traceSource.TraceEvent(TraceEventType.Error,
                    0,
                    "Received unsupported raw Blacklight II Bridge sample rate {0}.",
                    rawSampleRate);

                // Unsupported raw rates become (SampleRate)0, the same value AssistantStream maps
                // DockingPaneToken.activeManager to, so downstream code cannot tell them apart.
                return (SampleRate)0;
            }

            traceSource.TraceEvent(TraceEventType.Information,
                0,
                "Receive sample rate {0} for Blacklight II Bridge on port {1}.",
                sampleRate, port);

            return sampleRate;
        }

        private void RaiseStatusChanged(int port)
        {
            if (childContainer != null)
            {
                childContainer(this, new IntValueEventArgs(port));
            }
        }
    }
}
