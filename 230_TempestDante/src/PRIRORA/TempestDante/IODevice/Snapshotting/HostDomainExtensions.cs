/*
 * Turns a host from the domain model into DanteDeviceSettings and counts its audio channels.
 * Settings are built only for hosts in the default grouping that are not SDP devices. Their
 * capabilities come from the host's network status and from the channel counts of its audio
 * sub-host.
 */
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IODevice;

namespace PRIRORA.TempestDante.IODevice.Snapshotting
{
    public static class HostDomainExtensions
    {
        private static readonly string audioSubHostName = SubHostId.Audio.ToString();
        
        /// <summary>
        /// Returns null for hosts outside the default grouping or classified as SdpDevice. IsOnline
        /// and WasAutodetected are always false here; the network status reaches only Capabilities.
        /// </summary>
        public static DanteDeviceSettings GetSettings(this Host host)
        {
            if (host.GroupingID.GroupName != DefaultDeviceGroupingIdsProvider.DefaultGroupingId.GroupName)
            {
                return null;
            }

            if (host.Classification == SdpDevice.Classification)
            {
                return null;
            }

            return new DanteDeviceSettings
            {
                Name = host.Name,
                Classification = host.Classification,
                Id = host.DeviceId.ToString(),
                Capabilities = BuildCapabilities(host),
                IsOnline = false,
                WasAutodetected = false
                    
            };
        }

        private static Capabilities BuildCapabilities(this Host host)
        {
            return new Capabilities(host.NetStatus != NetworkStatus.Offline, host.CountAudioChannels(DeviceIOCollection.IoSlotId.Input), host.CountAudioChannels(DeviceIOCollection.IoSlotId.Output));
        }

        public static int CountAudioChannels(this Host host, DeviceIOCollection.IoSlotId ioSlotId)
        {
            // Returns 0 when no sub-host is named after SubHostId.Audio or when CountIo yields
            // null. Cast throws if any sub-domain is not a SubHost.
            var audioSubHost = host.SubDomains.Cast<SubHost>().FirstOrDefault(subHost => subHost.Name == audioSubHostName);
            if (audioSubHost == null)
            {
                return 0;
            }

            return DeviceIOCollection.CountIo(audioSubHost, ioSlotId) ?? 0;
        }
    }
}
