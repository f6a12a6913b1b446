/*
 * Two builders over AudioDeviceIOBuilder. DigitalInputDriverBuilder picks one of three input
 * driver kinds for each input channel and builds line output drivers. DigitalOutputDriverBuilder
 * builds the mono digital input and output channel drivers. Both size their channels from the
 * inherited InputCount and OutputCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class DigitalInputDriverBuilder : AudioDeviceIOBuilder<DanteDeviceIO, LineOutputChannelDriver>
    {
        private bool _lineOnlyInputsHaveGain;
        private ushort[] _inputsWithMic;

        public bool LineOnlyInputsHaveGain
        {
            get
            {
                return _lineOnlyInputsHaveGain;
            }

            set
            {
                _lineOnlyInputsHaveGain = value;
            }
        }

        public ushort[] InputsWithMic
        {
            get
            {
                return _inputsWithMic;
            }

            set
            {
                _inputsWithMic = value;
            }
        }

        protected override IEnumerable<DanteDeviceIO> BuildInputChannels(Slot slot)
        {
            // ToList builds every driver when this method is called, not each time the result is
            // enumerated.
            return Enumerable
                .Range(1, InputCount)
                .SelectMany<int, DanteDeviceIO>(channelNumber =>
                {
                    // A number listed in InputsWithMic gets the mic gain driver; otherwise
                    // LineOnlyInputsHaveGain picks the gain-only driver, and the plain driver
                    // comes last. For example, InputsWithMic {2}, the flag true and InputCount 3
                    // give gain-only, mic, gain-only. A null array means no mic inputs, and
                    // duplicate entries change nothing.
                    if (InputsWithMic != null && Array.Exists(InputsWithMic, c => c == channelNumber))
                    {
                        return DigitalInputGainIDriver.LoadBuilderAndSaveStream(slot, 1, (ushort)channelNumber);
                    }

                    if (LineOnlyInputsHaveGain)
                    {
                        return DigitalInputGainOnlyDriver.LoadBuilderAndSaveStream(slot, 1, (ushort)channelNumber);
                    }

                    return DigitalInputDriver.LoadBuilderAndSaveStream(slot, 1, (ushort)channelNumber);
                })
                .ToList();
        }

        protected override IEnumerable<LineOutputChannelDriver> BuildOutputChannels(Slot slot)
        {
            return LineOutputChannelDriver.LoadBuilderAndSaveStream(slot, OutputCount);
        }
    }

    /// <summary>
    /// RENSAVIA builder: pairs of digital inputs and outputs from the slot.
    /// </summary>
    internal sealed class DigitalOutputDriverBuilder : AudioDeviceIOBuilder<DigitalInputChannelDriver, DigitalOutputChannelDriver>
    {
        protected override IEnumerable<DigitalInputChannelDriver> BuildInputChannels(Slot slot)
        {
            // Input pairs start at 1, and InputCount must pass the even-count assert in
            // DigitalInputChannelDriver.
            return DigitalInputChannelDriver.LoadBuilderAndSaveStream(slot, 1, InputCount);
        }

        protected override IEnumerable<DigitalOutputChannelDriver> BuildOutputChannels(Slot slot)
        {
            return DigitalOutputChannelDriver.LoadBuilderAndSaveStream(slot, OutputCount);
        }
    }
}
