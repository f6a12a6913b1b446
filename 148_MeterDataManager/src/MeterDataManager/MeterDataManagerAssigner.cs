using PRIRORA.AssignerLib;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

using System.Diagnostics;


using System.Net.Sockets;

using AssignerLib = PRIRORA.AssignerLib;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace MeterDataManager
{
    /// <summary>
    /// MeterDataManagerAssigner class passes the meter destinations and meter source IP addresses
    /// received through the assigner on to the meter data forwarder.
    /// </summary>
	public class MeterDataManagerAssigner : ConnectedAssigner
	{
        // Assigner names.
        private const string MeterDestinationsListCtrlName = "MeterDestinationsList";
	    /// <summary>
	    /// These strings must match the assigner's control and function names exactly, because the
	    /// assignment is made by name.
	    /// </summary>
	    private const string DspMeterSourceIpAddressCtrlName = "DspMeterSourceIpAddresses";
	    private const string DawMeterSourceIpAddressCtrlName = "DawMeterSourceIpAddress";
        private const string MeterDestinationsListFeedName = "MeterDestinationsFeed";
        private const string ActiveDspIpAddressControlName = "ActiveDspIpAddresses";

        private readonly MeterDataForwarder mMeterDataForwarder;

        /// <summary>
        /// Passes the whole destination list to the forwarder, which reconciles it. Values that are
        /// not a string list are logged and ignored.
        /// </summary>
        private void MeterDestinationOnDisplayChanged(object sender, NetworkTypes.ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is NetworkTypes.StringListValueEventArgs)
            {
                mMeterDataForwarder.SetNewForwardEndPointList(((NetworkTypes.StringListValueEventArgs)valueEventArgs).StringListValue);
            }
            else
            {
                mTrace.TraceEvent(TraceEventType.Error, 0, "MeterDestinationsCtrlOnDisplayChanged received unsupported value of type {0}.", valueEventArgs.GetType());
            }
        }

        private void DspMeterSourceIpAddrOnDisplayChanged(object sender, NetworkTypes.ValueEventArgs valueEventArgs)
        {
            var stringListValEventArgs = valueEventArgs as NetworkTypes.StringListValueEventArgs;
            if (stringListValEventArgs == null)
            {
                mTrace.TraceEvent(TraceEventType.Error, 0, "Received invalid value for DSP meter source IP addresses. {0}.", valueEventArgs);
                return;
            }

            var sourceAddresses = stringListValEventArgs.StringListValue;

            if (sourceAddresses == null)
            {
                mTrace.TraceEvent(TraceEventType.Error, 0, "Received null list of meter source IP addresses.");
                return;
            }

            // The count must be 2 with redundant DSP networks and 1 otherwise. Any other count is
            // rejected and leaves the current sources unchanged.
            if (sourceAddresses.Count != (Options.Options.SupportsRedundantNetworksForDsp ? 2 : 1))
            {
                mTrace.TraceEvent(TraceEventType.Error, 0, "DspMeterSourceIpAddrCtrlOnDisplayChanged given invalid number of addresses ({0}).", sourceAddresses.Count);
                return;
            }

            // Index 0 is the primary DSP source and index 1 is the secondary.
            mMeterDataForwarder.SetNewMeterSourceIpAddress(ForwardedMeterSource.DspPrimary, sourceAddresses[0]);
            if (sourceAddresses.Count > 1)
            {
                mMeterDataForwarder.SetNewMeterSourceIpAddress(ForwardedMeterSource.DspSecondary, sourceAddresses[1]);
            }
        }

        /// <summary>
        /// Sets the DAW meter source IP address from the new value of the control.
        /// </summary>
        /// <param name="sender">Sender of address information event.</param>
        /// <param name="valueEventArgs">Valid DAW meter source IP address as last valid state of input control.</param>
        private void DawMeterSourceIpAddrOnDisplayChanged(object sender, NetworkTypes.ValueEventArgs valueEventArgs)
        {
            var txtValueEventArgs = valueEventArgs as NetworkTypes.TextValueEventArgs;
            if (txtValueEventArgs == null)
            {
                mTrace.TraceEvent(TraceEventType.Error, 0, "Received invalid value for DAW meter source IP addresses. {0}.", valueEventArgs);
                return;
            }

            // An empty or null text stops DAW reception, because the listener then clears its
            // sender address.
            mMeterDataForwarder.SetNewMeterSourceIpAddress(ForwardedMeterSource.DawControl, txtValueEventArgs.TxtValue);
        }

        private void MeterDestinationsOnConnectionChanged(object sender, AssignerLib.AssignerClient.ConnectionChangedEventArgs connectionChangedEventArgs)
        {
            if (connectionChangedEventArgs.Connected)
            {
                // Assignments are made again on every reconnect, so updates keep arriving after a
                // connection loss. Disconnects take no action.
                AssignToDestinationsFeedAndSourceIpAddresses();
            }
        }

        /// <summary>
        /// Assigns the meter destinations list control, the DSP meter source IP addresses control and,
        /// with DAW control, the DAW meter source IP address control to their functions, so that meter
        /// data destinations and sources are updated in the meter data manager.
        /// </summary>
        private static void AssignToDestinationsFeedAndSourceIpAddresses()
        {
            // Assign meterDestinations feed (as current reference) to MeterDestinations Control to receive update assignments from Assigner.
            AssignerLib.Assigner.TheAssigner.AssignByName(MeterDestinationsListCtrlName,
                                                          NetworkTypes.AssignerRegularity.Any, 0, NetworkTypes.AssignerControlLocation.Primary,
                                                          MeterDestinationsListFeedName,
                                                          NetworkTypes.AssignerRegularity.Any, 0, NetworkTypes.AssignerFunctionLocation.FunctionMcu);

            // The DSP source control is fed from the active DSP IP addresses function.
            AssignerLib.Assigner.TheAssigner.AssignByName(DspMeterSourceIpAddressCtrlName,
                                                          NetworkTypes.AssignerRegularity.Any, 0, NetworkTypes.AssignerControlLocation.Primary,
                                                          ActiveDspIpAddressControlName,
                                                          NetworkTypes.AssignerRegularity.Any, 0, NetworkTypes.AssignerFunctionLocation.FunctionMcu);

            if (Options.Options.HasDawControl)
            {
                // The DAW control and its function share the same name.
                AssignerLib.Assigner.TheAssigner.AssignByName(DawMeterSourceIpAddressCtrlName,
                                                              NetworkTypes.AssignerRegularity.Any, 0, NetworkTypes.AssignerControlLocation.Primary,
                                                              DawMeterSourceIpAddressCtrlName,
                                                              NetworkTypes.AssignerRegularity.Any, 0, NetworkTypes.AssignerFunctionLocation.FunctionMcu);
            }
        }

	    /// <summary>
        /// Contexts of trace debug messages generated by me.
        /// </summary>
		private static readonly SeverityTraceSource mTrace = new SeverityTraceSource("MeterDataManagerAssigner");
	}
}
