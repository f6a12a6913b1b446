/*
 * A bulk I/O card whose ports are laid out according to a BlacklightDeviceType. The constructor
 * builds one primary and one secondary port per connector pair and starts in the no-device layout.
 * Setting DeviceType sets ChangeComponent (true for Single or Double) and raises
 * DeviceTypeChanged; ports are reconfigured when HandleIsActiveChanged runs, which picks the
 * no-device, single or twin layout. Each layout refreshes fitted states first, and
 * PortShouldBeFitted limits a Double card in broadcast compatibility mode to even port positions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.BulkIO
{
    public class BlacklightCard : BulkIOCard
    {
        /// <summary>
        /// Also offsets secondary port indices: a secondary port gets its connector index plus 16,
        /// so connector 3 gives 19.
        /// </summary>
        public const int MaxPorts = 8;
        static readonly SeverityTraceSource trace = new SeverityTraceSource("BlacklightCard", true);
        BlacklightDeviceType deviceType;
        bool inBroadcastCompatibilityMode;

        public BlacklightCard(int index, IEnumerable<ConnectorPair> bulkIOConnectorPairs)
          : base(index, CreatePrimaryPorts(bulkIOConnectorPairs), CreateSecondaryPorts(bulkIOConnectorPairs))
        {
            Regularity = AssignerRegularity.BlacklightIP;
            // Starts with every port inactive and primary ports on the Primary scheme.
            ConfigureAsNoDevice();
        }

        static IEnumerable<PrimaryPort> CreatePrimaryPorts(IEnumerable<ConnectorPair> connectorPairs)
        {
            // The indexed Select overload makes indexOnCard the zero-based position of the pair in
            // the sequence.
            return connectorPairs.Select(CreatePrimaryPort);
        }

        static IEnumerable<SecondaryPort> CreateSecondaryPorts(IEnumerable<ConnectorPair> connectorPairs)
        {
            return connectorPairs.Select(CreateSecondaryPort);
        }

        static int GetSecondaryPortIndex(ConnectorPair connectorPair)
        {
            return connectorPair.Index + MaxPorts * 2;
        }

        public sealed override string ShortClassification
        {
            get { return "BLII"; }
        }

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        public BlacklightDeviceType DeviceType
        {
            get { return deviceType; }
            // Assigning the current value returns early, so no event is raised and the layout is
            // not touched.
            internal set
            {
                if (deviceType == value)
                    return;

                deviceType = value;
                ApplyDeviceType();
            }
        }

        public bool InBroadcastCompatibilityMode
        {
            get { return inBroadcastCompatibilityMode; }
            set
            {
                if (inBroadcastCompatibilityMode == value)
                    return;

                inBroadcastCompatibilityMode = value;

                // Only a Double card reconfigures at once, since the mode changes fitting only for
                // Double in PortShouldBeFitted.
                if (DeviceType == BlacklightDeviceType.Double)
                    ConfigureAsTwinDevice();
            }
        }

        void ApplyDeviceType()
        {
            // The field already holds the new type here, so an undefined value leaves
            // ChangeComponent false and throws before DeviceTypeChanged is raised.
            ChangeComponent = false;

            switch (DeviceType)
            {
                case BlacklightDeviceType.None:
                    break;
                case BlacklightDeviceType.Single:
                case BlacklightDeviceType.Double:
                    ChangeComponent = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            OnDeviceTypeChanged();
        }

        protected override void HandleIsActiveChanged()
        {
            // With ChangeComponent set, DeviceType picks the layout; the default branch clears
            // ChangeComponent and configures nothing. The base call runs afterwards and sets each
            // port's IsActive to ChangeComponent.
            if (ChangeComponent)
                switch (DeviceType)
                {
                    case BlacklightDeviceType.Single:
                        ConfigureAsSingleDevice();
                        break;
                    case BlacklightDeviceType.Double:
                        ConfigureAsTwinDevice();
                        break;
                    default:
                        ChangeComponent = false;
                        break;
                }
            else
                ConfigureAsNoDevice();

            base.HandleIsActiveChanged();
        }

        void ConfigureAsNoDevice()
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as no device", this);
            // Fitted states are recomputed first so each port's ViewResource matches the current
            // type and mode before activation changes.
            RefreshAllPortIsFittedStates();

            // Secondary ports are only deactivated; primary ports are also reset to the Primary
            // scheme.
            foreach (SecondaryPort entry in this.SecondaryPorts)
            {
                entry.IsActive = false;
                trace.TraceEvent(TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", entry, entry.Redundancy);
            }

            foreach (PrimaryPort port in this.PrimaryPorts)
            {
                port.CloneMemory(RedundancyScheme.Primary, false, false);
                port.IsActive = false;
                trace.TraceEvent(TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", port, port.Redundancy);
            }
        }

        void ConfigureAsSingleDevice()
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as single device", this);
            RefreshAllPortIsFittedStates();

            foreach (SecondaryPort entry in this.SecondaryPorts)
            {
                entry.IsActive = false;
                trace.TraceEvent(TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", entry, entry.Redundancy);
            }

            foreach (PrimaryPort port in this.PrimaryPorts)
            {
                port.CloneMemory(RedundancyScheme.Primary, false, null);
                port.IsActive = true;
                trace.TraceEvent(TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", port, port.Redundancy);
            }
        }

        void ConfigureAsTwinDevice()
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as twin device", this);
            RefreshAllPortIsFittedStates();

            // Unlike the other layouts, the twin layout treats primary and secondary ports alike,
            // giving each the Duplicate scheme and activating it.
            foreach (BulkIOPort port in Ports)
            {
                port.CloneMemory(RedundancyScheme.Duplicate, true, true);
                port.IsActive = true;
                trace.TraceEvent(TraceEventType.Verbose, 0, "{0} redundancy is now {1}", port, port.Redundancy);
            }
        }

        protected override bool PortShouldBeFitted(BulkIOPort port)
        {
            if (port == null)
                throw new ArgumentNullException("port");

            bool basicValidation = base.PortShouldBeFitted(port);

            if (!basicValidation)
                return false;

            BlacklightDeviceType type = DeviceType;
            if (type == BlacklightDeviceType.Double)
            {
                if (!InBroadcastCompatibilityMode)
                    return true;

                // Example: in broadcast compatibility mode positions 0, 2, 4 and 6 stay fitted
                // while 1, 3, 5 and 7 do not; a primary and secondary at the same position get the
                // same answer.
                return port.IndexOnCard % 2 == 0;
            }
            return true;
        }

        public event EventHandler DeviceTypeChanged;

        void OnDeviceTypeChanged()
        {
            // Copying the handler first means an unsubscribe between the check and the call cannot
            // leave it null.
            EventHandler handler = DeviceTypeChanged;

            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        static PrimaryPort CreatePrimaryPort(ConnectorPair connectorPair, int indexOnCard)
        {
            PrimaryPort port = new PrimaryPort(connectorPair);
            port.IndexOnCard = indexOnCard;
            return port;
        }

        static SecondaryPort CreateSecondaryPort(ConnectorPair connectorPair, int indexOnCard)
        {
            // Unlike a primary port, a secondary port is built from the derived index, not from
            // the connector pair.
            SecondaryPort port = new SecondaryPort(GetSecondaryPortIndex(connectorPair));
            port.IndexOnCard = indexOnCard;
            return port;
        }
    }
}
