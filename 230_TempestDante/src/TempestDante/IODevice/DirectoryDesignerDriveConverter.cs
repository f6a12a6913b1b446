/*
 * Publishes the SDP device list to displays as an assigner function named "SdpDeviceList".
 * ConnectDevice turns each index-and-device entry into a pair of index and SdpDeviceInformation,
 * then sends the list in one event. Details come from the valid SDP descriptor whose Guid matches
 * the device. Without a descriptor or session, only the device name is sent. Input from displays
 * is ignored.
 */
using SolteRen.Browsing;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice
{
    internal class DirectoryDesignerDriveConverter : PRIRORA.AssignerLib.AssignerFunction
    {
        public DirectoryDesignerDriveConverter()
            : base("SdpDeviceList",
                AssignerRegularity.PerConsole,
                AssignerRegularityHelper.Min(AssignerRegularity.PerConsole),
                0,
                DisplayAs.DisplayAsSdpDeviceList,
                SdpDeviceListValueEventArgs.Empty)
        {
        }

        public void ConnectDevice(Dictionary<int, PRIRORA.TempestDante.IODevice.SdpDevice> devicesByIndex)
        {
            // Sends a new list on every call, so displays always get the full set rather than
            // changes.
            SendToDisplays
            (
                new SdpDeviceListValueEventArgs
                (
                    devicesByIndex
                        .Select(CreateDeviceInformation)
                        .ToList()
                )
            );

            return;
        }

        protected override void Input(ValueEventArgs e)
        { }

        /// <summary>
        /// Looks up the descriptor on each call by scanning all valid descriptors for a matching
        /// Guid.
        /// </summary>
        private static Tuple<int, SdpDeviceInformation> CreateDeviceInformation(KeyValuePair<int, PRIRORA.TempestDante.IODevice.SdpDevice> entry)
        {
            Sdp sdp = Sdp.GetAllValidSdpDescriptors().FirstOrDefault(candidate => candidate.Guid == entry.Value.Guid);
            Sdp.SessionData session = sdp?.Session;

            if (session != null)
            {
                string information = session.Information;
                string originatorAddress = session.OriginatorIpAddress.ToString();
                string sessionId = session.Id.ToString();
                ushort channelCount = session.StreamNumChannels;
                uint sampleRate = session.StreamSampleRate;
                string clockSubdomain = session.NetworkClockSubdomain;
                string primaryAddress;
                string secondaryAddress = string.Empty;

                // With no media sections, the session connection address and stream port form the
                // primary address, as "<address> : <port>".
                if (sdp.Medias.Count == 0)
                {
                    primaryAddress = session.ConnectionAddress.ToString() + " : " + session.StreamPort.ToString();
                }
                else if (sdp.Medias.Count == 1)
                {
                    primaryAddress = sdp.Medias[0].ConnectionAddress.ToString() + " : " + sdp.Medias[0].Port.ToString();
                }
                else
                {
                    primaryAddress = sdp.Medias[0].ConnectionAddress.ToString() + " : " + sdp.Medias[0].Port.ToString();
                    secondaryAddress = sdp.Medias[1].ConnectionAddress.ToString() + " : " + sdp.Medias[1].Port.ToString();
                }

                return new Tuple<int, SdpDeviceInformation>(
                    entry.Key,
                    new SdpDeviceInformation(entry.Value.Name, information, originatorAddress, sessionId, channelCount, sampleRate, clockSubdomain, primaryAddress, secondaryAddress));
            }

            // A device whose descriptor or session is missing is still listed, under its index
            // with just its name.
            return new Tuple<int, SdpDeviceInformation>(entry.Key, new SdpDeviceInformation(entry.Value.Name));
        }
    }
}
