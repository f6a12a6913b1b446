/*
 * Extension that builds an ActionSerializer from a Dante audio source's TX channel and that
 * channel's host device, throwing ArgumentException when either one is missing.
 */
namespace PRIRORA.DanteRouting
{
    using System;
    using System.Diagnostics.Contracts;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.DanteRouting;

    internal static class WindowSettings
    {
        public static ActionSerializer SplitReference(this IDanteAudioSource source)
        {
            TxChannel txChannel = source.TxChannel;
            if (txChannel == null)
            {
                throw new ArgumentException("Dante audio source has no TX channel", "source");
            }

            // Both checks name "source" as the parameter, because the channel and the device are
            // both reached through it.
            RoutingDevice hostDevice = txChannel.HostDevice;
            if (hostDevice == null)
            {
                throw new ArgumentException("TX channel has no host device", "source");
            }

            return new ActionSerializer(hostDevice, txChannel);
        }
    }
}
