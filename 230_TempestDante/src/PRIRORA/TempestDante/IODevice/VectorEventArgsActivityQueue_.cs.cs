/*
 * Defines a periodic assigner function named "SdpDeviceList" that streams a list value to
 * displays. UncheckDevice turns each dictionary entry into a pair of its key and an
 * SdpDeviceInformation, then sends the whole list at once. Entries whose Guid matches a valid SDP
 * descriptor with a session carry the full session details, and the rest carry only the name.
 * Input is ignored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using SolteRen;
using SolteRen.Browsing;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.TempestDante.IODevice
{
    internal class VectorEventArgsActivityQueue : AssignerFunction
    {
        public VectorEventArgsActivityQueue() :
            base("SdpDeviceList", AssignerRegularity.Periodic, 
                AssignerRegularityHelper.Min(AssignerRegularity.Periodic), 0, DisplayAs.SdpDeviceList,
                SdpDeviceListValueEventArgs.Empty, InputValidity.Never,
                OutputValidity.StreamedListValue, DisplayUnits.Count, LedColourType.Normal, true)
        {

        }

        public void UncheckDevice(Dictionary<int, SdpDevice> sdpDevices)
        {
            SendToDisplays(new SdpDeviceListValueEventArgs(sdpDevices.Select(kvp =>
            {
                // The valid descriptors are fetched and scanned once per entry, and the first one
                // with a matching Guid is taken.
                var sdp = Sdp.GetAllValidSdpDescriptors().FirstOrDefault(s => s.Guid == kvp.Value.Guid);
                // A missing descriptor or a null session both lead to the name-only fallback.
                var session = sdp?.Session;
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
                    // With no medias, the primary address comes from the session, such as "address
                    // : port". With one media, it comes from that media. With two or more, the
                    // first two give the primary and secondary addresses and any others are
                    // ignored.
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
                    return new Tuple<int, SdpDeviceInformation>(kvp.Key,
                        new SdpDeviceInformation(kvp.Value.Name, information, originatorAddress, sessionId,
                            channelCount, sampleRate, clockSubdomain, primaryAddress, secondaryAddress));
                }
                // Name-only information for entries without a matching descriptor or session.
                return new Tuple<int, SdpDeviceInformation>(kvp.Key, new SdpDeviceInformation(kvp.Value.Name));
            }).ToList()));
        }

        /// <summary>
        /// Incoming values are discarded, in line with InputValidity.Never passed to the base.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
