/*
 * Assigner function that publishes a list of SDP device details to its displays. UpdateDevices
 * matches each dictionary entry by Guid against the currently valid SDP descriptors. When a
 * descriptor with a session is found, it sends session and stream details; otherwise it sends the
 * device name alone. Input discards incoming values, so the function only produces output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen.Browsing;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using Sdp = SolteRen.Browsing.Sdp;

namespace PRIRORA.TempestDante.IODevice
{
    internal class SdpDeviceListFunction : AssignerFunction
    {
        /// <summary>
        /// Registers under the name SdpDeviceList with minute regularity, list output and no input
        /// validity, starting from the empty list value.
        /// </summary>
        public SdpDeviceListFunction() : base(
            "SdpDeviceList",
            AssignerRegularity.Minute,
            AssignerRegularityHelper.Min(AssignerRegularity.Minute),
            0,
            DisplayAs.SdpDeviceList,
            SdpDeviceListValueEventArgs.Empty,
            InputValidity.None,
            OutputValidity.List,
            DisplayUnits.None,
            LedColourType.Standard,
            true)
        {
        }

        public void UpdateDevices(Dictionary<int, SdpDevice> devices)
        {
            SendToDisplays(new SdpDeviceListValueEventArgs(
                devices
                    .Select(device =>
                    {
                        // The descriptor list is fetched again for every device, and only the
                        // first descriptor with a matching Guid is used.
                        var sdp = Sdp.GetAllValidSdpDescriptors()
                            .FirstOrDefault(descriptor => descriptor.Guid == device.Value.Guid);
                        // A missing descriptor and a descriptor without a session both fall
                        // through to the name-only entry below.
                        var session = sdp?.Session;
                        if (session != null)
                        {
                            var information = session.Information;
                            var originatorAddress = session.OriginatorIpAddress.ToString();
                            var sessionId = session.Id.ToString();
                            var channelCount = session.StreamNumChannels;
                            var sampleRate = session.StreamSampleRate;
                            var networkClockSubdomain = session.NetworkClockSubdomain;
                            string streamAddress;
                            var altStreamAddress = string.Empty;
                            // Addresses are formatted as "address : port". With no media sections,
                            // the session's own address and port are used. One media section
                            // supplies the main address and leaves the alternate empty. Two or
                            // more supply main and alternate from the first two, and any further
                            // sections are ignored.
                            if (sdp.Medias.Count == 0)
                            {
                                streamAddress = session.ConnectionAddress.ToString() + " : " +
                                                session.StreamPort.ToString();
                            }
                            else if (sdp.Medias.Count == 1)
                            {
                                streamAddress = sdp.Medias[0].ConnectionAddress.ToString() + " : " +
                                                sdp.Medias[0].Port.ToString();
                            }
                            else
                            {
                                streamAddress = sdp.Medias[0].ConnectionAddress.ToString() + " : " +
                                                sdp.Medias[0].Port.ToString();
                                altStreamAddress = sdp.Medias[1].ConnectionAddress.ToString() + " : " +
                                                   sdp.Medias[1].Port.ToString();
                            }

                            return new Tuple<int, SdpDeviceInformation>(device.Key,
                                new SdpDeviceInformation(device.Value.Name, information, originatorAddress, sessionId,
                                    channelCount,
                                    sampleRate, networkClockSubdomain, streamAddress, altStreamAddress));
                        }

                        // Keeps the dictionary key, so a device without SDP details still appears
                        // in the list.
                        return new Tuple<int, SdpDeviceInformation>(device.Key,
                            new SdpDeviceInformation(device.Value.Name));
                    }).ToList()));
        }

        /// <summary>
        /// Incoming values are ignored.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
