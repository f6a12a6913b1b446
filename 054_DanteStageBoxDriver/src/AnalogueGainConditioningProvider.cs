/*
 * Pushes a device's analogue gain conditioning down to its input channels: for each channel the
 * auto-pad switch is registered first, then every gain handler of that channel gets the auto-pad
 * switch and operating level as device range modifiers. It also fixes the ownership domain of
 * input channel drivers and gives a base provider whose operating level is not supported.
 */
using System;
using System.Collections.Generic;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.DanteStageBox.Driver
{
    internal static class GainConditioningExtensions
    {
        public static void ApplyGainConditioning(this IEnumerable<IGainChannel> channels, IProvidesAnalogueGainConditioning gainConditioning)
        {
            foreach (IGainChannel channel in channels)
            {
                channel.RegisterGainSwitch(gainConditioning.AutoPadEnable);
                // OperatingLevel is read once per handler, so a provider whose getter throws fails
                // at the first handler, while a channel with no handlers never reads it.
                foreach (PRIRORA.TempestDante.IODevice.Control.GainAdjustmentHandler gainHandler in channel.GainAdjustmentHandlers)
                {
                    gainHandler.ConfigureDeviceGainRangeModifiers(gainConditioning.AutoPadEnable, gainConditioning.OperatingLevel);
                }
            }
        }
    }

    internal abstract partial class InputChannelDriver<TParameterId> : PRIRORA.TempestDante.IODevice.AudioInputChannel<TParameterId>, PRIRORA.TempestDante.IODevice.ITransmittedChannel
    where TParameterId : struct
    {
        protected InputChannelDriver(PRIRORA.SolraLor.Domains.Slot slot, int channelIndex)
        : this(slot, channelIndex, false)
        {
        }

        public sealed override DomainId? OwnershipDomainId => DomainId.AnalogueInputChannel;
    }

    internal abstract class AnalogueGainConditioningProvider : IProvidesAnalogueGainConditioning
    {
        public abstract PRIRORA.TempestDante.IODevice.Control.SwitchDeviceParameter AutoPadEnable { get; }

        PRIRORA.TempestDante.IODevice.Control.IntDeviceParameter IProvidesAnalogueGainConditioning.OperatingLevel => throw new NotSupportedException();
    }
}
