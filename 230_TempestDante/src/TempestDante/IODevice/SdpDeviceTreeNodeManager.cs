/*
 * Publishes a list of SDP devices to displays as an assigner function named SdpDeviceList.
 * SendDeviceList turns each keyed device into a key-plus-information pair by matching its Guid
 * against the valid SDP descriptors. Devices without a matching descriptor get only their name.
 * Input is ignored.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using SolteRen.Browsing;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class SdpDeviceTreeNodeManager : AssignerFunction
    {
        public SdpDeviceTreeNodeManager()
            : base(
                "SdpDeviceList",
                AssignerRegularity.ImportantRegular,
                AssignerRegularityHelper.Min(AssignerRegularity.ImportantRegular),
                0,
                DisplayAs.Integer,
                SdpDeviceListValueEventArgs.Empty,
                InputValidity.NoInput,
                OutputValidity.V2,
                DisplayUnits.Decibel,
                LedColourType.Unset,
                true)
        {
        }

        private static Tuple<int, SdpDeviceInformation> CreateDeviceInformation(KeyValuePair<int, SdpDevice> device)
        {
            // FirstOrDefault yields null when no descriptor matches, and the null-conditional
            // access then leaves session null. That sends the device to the name-only result
            // below.
            Sdp sdp = Sdp.GetAllValidSdpDescriptors().FirstOrDefault(descriptor => descriptor.Guid == device.Value.Guid);
            Sdp.SessionData session = sdp?.Session;
            if (session != null)
            {
                string information = session.Information;
                string originatorAddress = session.OriginatorIpAddress.ToString();
                string sessionId = session.Id.ToString();
                ushort streamNumChannels = session.StreamNumChannels;
                uint streamSampleRate = session.StreamSampleRate;
                string networkClockSubdomain = session.NetworkClockSubdomain;
                string primaryAddress;
                string secondaryAddress = string.Empty;
                // With no media entries, the session's connection address and stream port form the
                // primary address. With one entry, that entry's address and port are used. With
                // two or more, the first becomes primary and the second secondary, and any further
                // entries are ignored. Each address is formatted as the address, a spaced colon,
                // then the port.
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
                return new Tuple<int, SdpDeviceInformation>(device.Key, new SdpDeviceInformation(
                    device.Value.Name,
                    information,
                    originatorAddress,
                    sessionId,
                    streamNumChannels,
                    streamSampleRate,
                    networkClockSubdomain,
                    primaryAddress,
                    secondaryAddress));
            }
            // This name-only form is used when no session data is available.
            return new Tuple<int, SdpDeviceInformation>(device.Key, new SdpDeviceInformation(
                device.Value.Name));
        }

        public void SendDeviceList(Dictionary<int, SdpDevice> devices)
        {
            // The list follows the dictionary's enumeration order, and each tuple keeps the
            // dictionary key so receivers can match the entries back to devices.
            base.SendToDisplays(new SdpDeviceListValueEventArgs(devices.Select(CreateDeviceInformation).ToList()));
        }

        /// <summary>
        /// The function is declared with InputValidity.NoInput, and incoming values are discarded.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
