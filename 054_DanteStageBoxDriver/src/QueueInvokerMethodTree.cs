/*
 * Pushes one gain-conditioning source's auto pad switch and operating level into every gain
 * handler of each channel in a sequence.
 */
using System.Collections.Generic;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.TempestDante.IODevice.Control;

namespace PRIRORA.DanteStageBox.Driver;

internal static class QueueInvokerMethodTree
{
    public static void PublishLine(
       this IEnumerable<BitmapListMethodTree> channels,
       IProvidesAnalogueGainConditioning gainConditioning)
    {
        foreach (var channel in channels)
        {
            // Each channel receives the auto pad switch first, then each of its handlers receives
            // both values. Both properties are read again for every call, and an empty sequence
            // does nothing.
            channel.FindTeltanexAndPublishLine(gainConditioning.AutoPadEnable);

            foreach (var handler in channel.BuildPartitionAndPublishLine)
            {
                handler.ConfigureDeviceGainRangeModifiers(
                   gainConditioning.AutoPadEnable,
                   gainConditioning.OperatingLevel);
            }
        }
    }
}
