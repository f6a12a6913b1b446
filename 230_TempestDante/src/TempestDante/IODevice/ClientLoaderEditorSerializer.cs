/*
 * Builds a list of display entries from a dictionary of SDP devices and sends it to displays. Each
 * device is matched by Guid against the currently valid SDP descriptors. If a match with a session
 * is found, the entry gets that session's details and up to two media addresses; otherwise it gets
 * only the device name. Input ignores everything, so data only flows when UncheckForm is called.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SdpDeviceListValueEventArgs = PRIRORA.NetworkTypes.IODevice.SdpDeviceListValueEventArgs;

namespace PRIRORA.TempestDante.IODevice
{
    internal class ClientLoaderEditorSerializer : AssignerFunction
    {
        public ClientLoaderEditorSerializer()
            : base(
                "SdpDeviceList",
                AssignerRegularity.EventDriven,
                AssignerRegularityHelper.Min(AssignerRegularity.EventDriven),
                0,
                DisplayAs.SdpDeviceList,
                SdpDeviceListValueEventArgs.Empty,
                InputValidity.OptionalValueOnly,
                OutputValidity.ValueHistory,
                DisplayUnits.None,
                LedColourType.None,
                true)
        {
        }

        public void UncheckForm([SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",  Justification = "n/a")] Dictionary<int, SdpDevice> devices)
        {
            // Entries follow the dictionary's enumeration order, and an empty dictionary sends an
            // empty list. A null dictionary makes Select throw ArgumentNullException.
            SendToDisplays(new SdpDeviceListValueEventArgs(devices.Select(PublishSelection).ToList()));
        }

        protected override void Input(ValueEventArgs e)
        {
            // No Inputs
        }

        private static Tuple<int, SdpDeviceInformation> PublishSelection(KeyValuePair<int, SdpDevice> device)
        {
            // The valid descriptors are fetched again for every device, so n devices cause n
            // lookups. If several descriptors share a Guid, only the first is used.
            SolteRen.Browsing.Sdp descriptor = SolteRen.Browsing.Sdp.GetAllValidSdpDescriptors()
                .FirstOrDefault(sdp => sdp.Guid == device.Value.Guid);
            // A missing descriptor and a descriptor without a session both leave session null, so
            // both fall through to the name-only entry below.
            var session = descriptor?.Session;
            if (session != null)
            {
                string information = session.Information;
                string originatorAddress = session.OriginatorIpAddress.ToString();
                string sessionId = session.Id.ToString();
                ushort channelCount = session.StreamNumChannels;
                uint sampleRate = session.StreamSampleRate;
                string clockSubdomain = session.NetworkClockSubdomain;
                string primaryAddress;
                // Stays empty unless the descriptor has at least two media entries.
                string secondaryAddress = string.Empty;
                // The media count picks the addresses. With none, the session connection address
                // and stream port are used; with one, media 0 is used. With two or more, media 0
                // becomes primary and media 1 secondary, and any further media are ignored. Each
                // address is formatted as "address : port".
                if (descriptor.Medias.Count == 0)
                {
                    primaryAddress = session.ConnectionAddress.ToString() + " : " + session.StreamPort.ToString();
                }
                else if (descriptor.Medias.Count == 1)
                {
                    primaryAddress = descriptor.Medias[0].ConnectionAddress.ToString() + " : " + descriptor.Medias[0].Port.ToString();
                }
                else
                {
                    primaryAddress = descriptor.Medias[0].ConnectionAddress.ToString() + " : " + descriptor.Medias[0].Port.ToString();
                    secondaryAddress = descriptor.Medias[1].ConnectionAddress.ToString() + " : " + descriptor.Medias[1].Port.ToString();
                }

                return new Tuple<int, SdpDeviceInformation>(
                    device.Key,
                    new SdpDeviceInformation(device.Value.Name, information, originatorAddress, sessionId, channelCount, sampleRate, clockSubdomain, primaryAddress, secondaryAddress));
            }

            // This entry carries the name only, with every other field left to
            // SdpDeviceInformation's defaults.
            return new Tuple<int, SdpDeviceInformation>(device.Key, new SdpDeviceInformation(device.Value.Name));
        }
    }
}
