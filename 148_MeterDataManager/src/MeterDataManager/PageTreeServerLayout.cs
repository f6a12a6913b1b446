using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.Redundancy;
using Options;

namespace MeterDataManager
{
    /// <summary>
    /// Connects the assigner's meter destination list and meter source address values to the
    /// manager when the assigner client connects.
    /// </summary>
    public class PageTreeServerLayout : ConnectedAssigner
    {

        private const string MeterDestinationsListName = "MeterDestinationsList";
        private const string MeterSourceIpAddressName = "MeterSourceIpAddress";

        private readonly DomainSetServerLayout _mMeterDataManager;

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("MeterDataManagerAssigner", true);

        private void OnMeterDestinationsChanged(object unused, ValueEventArgs e)
        {
            // Values of any other type are dropped without a trace.
            if (!(e is StringListValueEventArgs args)) return;
            _mMeterDataManager.UncheckMethod(args.StringListValue);
        }

        private void OnMeterSourceIpAddressChanged(object unused, ValueEventArgs e)
        {
            StringListValueEventArgs args = e as StringListValueEventArgs;
            if (args == null)
            {
                TraceSource.TraceEvent(TraceEventType.Warning, 0,
                                       "Received invalid value for meter source IP address. {0}.", e);
                return;
            }
            // A null list is rejected here because QuoteReference reads its Count without checking
            // for null.
            if (args.StringListValue == null)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "Received null list of meter source IP addresses.");
                return;
            }
            _mMeterDataManager.QuoteReference(args.StringListValue);
        }

        private static void OnConnectionChanged(object unused, PRIRORA.AssignerLib.AssignerClient.ConnectionChangedEventArgs e)
        {
            // Assignments are made again on every connect, so they are restored after a
            // reconnection.
            if (e.Connected)
            {
                AssignConnections();
            }
        }

        private static void AssignConnections()
        {
            // For the receiver: connect to ANY request for MeterDestinations, respond with
            // a RESPONSE for each of the addresses on our list of forwarding addresses (which
            // can be modified using our addon)
            Assigner.TheAssigner.AssignByName(MeterDestinationsListName
                                                   , AssignerRegularity.ConnectToAny, 0
                                                   , AssignerControlLocation.OnClient
                                                   , "MeterDestinationsFeed"
                                                   , AssignerRegularity.ConnectToAny, 0
                                                   , AssignerFunctionLocation.OnClient);

            // For the forwarder: Connect to ANY request for MeterSourceIpAddress, respond
            // with a single RESPONSE containing the IP address of the sender of the meter
            // data the receiver is forwarding (we get this from the terminal addon).
            Assigner.TheAssigner.AssignByName(MeterSourceIpAddressName,
                                                   AssignerRegularity.ConnectToAny, 0
                                                   , AssignerControlLocation.OnClient
                                                   , "ActiveDspIpAddress"
                                                   , AssignerRegularity.ConnectToAny, 0
                                                   , AssignerFunctionLocation.OnClient);
        }
    }
}
