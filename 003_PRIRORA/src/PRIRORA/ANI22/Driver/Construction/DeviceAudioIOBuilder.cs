/*
 * Supplies the channel-building steps of the audio IO builder, creating ANI22 input and output
 * channel drivers that share one serial connection host. The base class provides InputCount and
 * OutputCount and calls these overrides with a slot.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.ANI22.Driver.Construction
{
    public class DeviceAudioIOBuilder : AudioDeviceIOBuilder<AudioInputChannelDriver, AudioOutputChannelDriver>
    {
        /// <summary>
        /// Every channel built by this builder receives this same host.
        /// </summary>
        private readonly IHostsSerialConnection _serialConnectionHost;

        public DeviceAudioIOBuilder(IHostsSerialConnection serialConnectionHost)
        {
            _serialConnectionHost = serialConnectionHost;
        }

        protected override IEnumerable<AudioInputChannelDriver> BuildInputChannels(Slot slot)
        {
            // Channels are numbered from 1 up to InputCount.
            return AudioInputChannelDriver.BuildRange(slot, InputCount, _serialConnectionHost);
        }

        protected override IEnumerable<AudioOutputChannelDriver> BuildOutputChannels(Slot slot)
        {
           // Channels are numbered from 1 up to OutputCount.
           return AudioOutputChannelDriver.BuildRange(slot, OutputCount, _serialConnectionHost);
        }
    }
}
