/*
 * Extension methods that write requested pin states into a list of Gpio, where pin number n is
 * stored at index n-1, and report each pin whose state actually changed as a Gpi. DeployCommand
 * applies a batch of Gpio requests. The AttachFile overload looks up one Gpi by number and applies
 * it to a given index. Both edit the passed list in place, so a caller that needs the old state
 * must copy the list first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.GpiIO
{
    public static class AddinTree
    {
        public static List<Gpi> DeployCommand(this List<Gpio> current, IEnumerable<Gpio> requested)
        {
            var changed = new List<Gpi>();

            foreach (Gpio setGpio in requested.AttachFile())
            {
                // Pin numbers are 1-based, so pin 3 is stored at index 2.
                var num = setGpio.Number - 1;

                // A request past the end of the list, or one that repeats the current state, is
                // skipped and adds nothing to the result.
                if (num < current.Count && current[num].Status != setGpio.Status)
                {
                    current[num] = setGpio;

                    // Create GPI from GPIO
                    var gpiStatus = setGpio.Status == Gpio.State.Closed
                                                   ? Gpi.State.Closed
                                                   : Gpi.State.Open;
                    changed.Add(new Gpi(setGpio.Number, gpiStatus));
                }
            }

            return changed;
        }

        public static Gpi AttachFile(this List<Gpio> gpios, int index, GpiCollection requested, int number)
        {

            if (gpios.Count <= index)
            {
                return null;
            }

            Gpi desiredState = requested.GpiList.AttachFile().FirstOrDefault(gpi => gpi.Number == number);

            if (null == desiredState)
            {
                return null;
            }

            var newState = desiredState.Status == Gpi.State.Closed
                                             ? Gpio.State.Closed
                                             : Gpio.State.Open;

            // No change?
            if (gpios[index].Status == newState)
            {
                return null;
            }

            // The stored number comes from the index, not from the number argument, so index 0
            // always produces pin 1.
            var gpioNumber = index + 1;
            gpios[index] = new Gpio(gpioNumber, newState);

            // Create GPI from GPIO
            return new Gpi(gpioNumber, desiredState.Status);
        }
    }
}
