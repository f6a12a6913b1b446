/*
 * Supplies two channel builders, one for each driver family, that turn the base builder's input
 * and output counts into channel drivers for a slot. Each builder keeps the serial connection host
 * it was given and hands it to every channel it creates, so the channels' serial parameters all
 * use that host's link.
 */
using System.Collections.Generic;
using PRIRORA.IODevice.Parameter;
using PRIRORA.RenveliaWirelessStagebox.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RenveliaWirelessStagebox.Driver.Construction
{
    public class AxientAudioDeviceIOBuilder : AudioDeviceIOBuilder<AxientAudioInputChannelDriver, AxientAudioOutputChannelDriver>
    {
        private readonly IHostsSerialConnection serialConnectionHost;
        
        public AxientAudioDeviceIOBuilder(IHostsSerialConnection serialConnectionHost)
        {
            this.serialConnectionHost = serialConnectionHost;
        }

        protected override IEnumerable<AxientAudioInputChannelDriver> BuildInputChannels(Slot slot)
        {
            // Channels are numbered from 1, so an InputCount of 4 yields channels 1 to 4; the
            // count is narrowed to ushort because BuildRange takes a ushort count.
            return AxientAudioInputChannelDriver.BuildRange(slot, 1, (ushort)this.InputCount, this.serialConnectionHost);
        }

        protected override IEnumerable<AxientAudioOutputChannelDriver> BuildOutputChannels(Slot slot)
        {
            return AxientAudioOutputChannelDriver.BuildRange(slot, 1, (ushort)this.OutputCount, this.serialConnectionHost);
        }
    }

    /// <summary>
    /// Follows the same pattern as the Axient builder but produces ULXD channel drivers;
    /// ULXD_DeviceDriver creates this builder and passes itself as the host.
    /// </summary>
    public class ULXD_AudioDeviceIOBuilder : AudioDeviceIOBuilder<ULXD_AudioInputChannelDriver, ULXD_AudioOutputChannelDriver>
    {
        private readonly IHostsSerialConnection serialConnectionHost;
        
        public ULXD_AudioDeviceIOBuilder(IHostsSerialConnection serialConnectionHost)
        {
            this.serialConnectionHost = serialConnectionHost;
        }

        protected override IEnumerable<ULXD_AudioInputChannelDriver> BuildInputChannels(Slot slot)
        {
            return ULXD_AudioInputChannelDriver.BuildRange(slot, 1, (ushort)this.InputCount, this.serialConnectionHost);
        }

        protected override IEnumerable<ULXD_AudioOutputChannelDriver> BuildOutputChannels(Slot slot)
        {
            return ULXD_AudioOutputChannelDriver.BuildRange(slot, 1, (ushort)this.OutputCount, this.serialConnectionHost);
        }
    }
}
