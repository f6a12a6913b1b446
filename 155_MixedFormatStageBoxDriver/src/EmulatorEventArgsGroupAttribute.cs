using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

using PRIRORA.MixedFormatStageBox.Driver;


namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    /// Builds the analogue input and output channel objects of the hardware device. Each input channel is
    /// built as a microphone input, a line input with gain or a plain input, depending on the configuration.
    /// </summary>
    internal sealed class EmulatorEventArgsGroupAttribute : AudioDeviceIOBuilder<DanteDeviceIO, OutlineFactoryGroupAttribute>
    {
        // The underlying member variables for the public properties.
        private bool lineOnlyInputsHaveGain;
        private ushort[] inputsWithMic;

        /// <summary>
        /// Gets or sets a value indicating whether inputs that are configured with line gain should have
        /// a gain control.
        /// </summary>
        public bool LineOnlyInputsHaveGain
        {
            get
            {
                return lineOnlyInputsHaveGain;
            }

            set
            {
                lineOnlyInputsHaveGain = value;
            }
        }

        /// <summary>
        /// Gets or sets the 1-based numbers of the channels that are configured with microphone gain.
        /// </summary>
        public ushort[] InputsWithMic
        {
            get
            {
                return inputsWithMic;
            }

            set
            {
                inputsWithMic = value;
            }
        }

        /// <summary>
        /// Builds one or more <see cref="DanteDeviceIO"/> objects that the device has on the specified
        /// slot. If this <c>DeviceIOBuilder</c> has multiple channels that need to be described then
        /// this method will return multiple objects.
        /// </summary>
        /// <param name="slot">The slot on which the device is being described.</param>
        /// <returns>
        /// One or more <see cref="DanteDeviceIO"/> objects.
        /// </returns>
        protected override IEnumerable<DanteDeviceIO> BuildInputChannels(Slot slot)
        {
            // Channel numbers are 1-based, from 1 to InputCount; InputCount 0 gives an empty list.
            // ToList builds the channels at once rather than on each enumeration.
            return Enumerable.Range(1, (int)this.InputCount).SelectMany<int, DanteDeviceIO>(number =>
            {
                // The mic list takes priority over LineOnlyInputsHaveGain; a null list means no
                // channel is a mic input. For example, with InputsWithMic {2,4} and gain on,
                // channels 2 and 4 are mic inputs and the others are line-gain inputs.
                if (this.InputsWithMic != null && Array.Exists<ushort>(this.InputsWithMic, index => index == number))
                {
                    // Each builder is asked for one channel, with the current number as its index.
                    return DriveResolverGroupAttribute.RegisterReferenceAndClearServer(slot, 1, (ushort)number);
                }
                if (this.LineOnlyInputsHaveGain)
                {
                    return VectorLayoutGroupAttribute.RegisterReferenceAndClearServer(slot, 1, (ushort)number);
                }
                // Used when the channel is not in the mic list and line gain is off.
                return BitmapQueueGroupAttribute.RegisterReferenceAndClearServer(slot, 1, (ushort)number);
            }).ToList();
        }

        /// <summary>
        /// Outputs are always built by a single builder, with no per-channel choice.
        /// </summary>
        protected override IEnumerable<OutlineFactoryGroupAttribute> BuildOutputChannels(Slot slot)
        {
            return OutlineFactoryGroupAttribute.RegisterReferenceAndClearServer(slot, this.OutputCount);
        }
    }
}
