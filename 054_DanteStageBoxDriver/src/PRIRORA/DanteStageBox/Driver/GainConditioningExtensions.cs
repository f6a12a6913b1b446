/*
 * Applies a provider's conditioning to each channel in turn. First the provider's auto-pad switch
 * goes to the channel, then the provider goes to every gain range controller that channel yields.
 * An exception stops the loop partway.
 */
using PRIRORA.DanteStageBox.Driver.Construction;
using System.Collections.Generic;

namespace PRIRORA.DanteStageBox.Driver
{
    internal static class GainConditioningExtensions
    {
        public static void ApplyGainConditioning(this IEnumerable<IGainConditionedChannel> channels, IProvidesAnalogueGainConditioning gainConditioning)
        {
            foreach (IGainConditionedChannel channel in channels)
            {
                channel.ApplyAutoPadEnable(gainConditioning.AutoPadEnable);

                foreach (MicGainRangeController controller in channel.GainRangeControllers)
                {
                    controller.ChangeWindowAndDisconnectNetwork(gainConditioning);
                }
            }
        }
    }
}
