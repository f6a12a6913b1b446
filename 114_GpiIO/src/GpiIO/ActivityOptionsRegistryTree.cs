/*
 * Merges GPIO state reports into a list where number n lives at index n minus 1, and returns Gpi
 * records only for entries whose state actually changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.GpiIO
{
    public static class ActivityOptionsRegistryTree
    {
        /// <summary>
        /// Numbers past the end of the list and unchanged states are skipped. A Number below 1
        /// gives a negative index, and the List indexer throws. Example: with 4 states, an update
        /// for number 2 set to On, where entry 2 is Off, stores the update and adds Gpi(2, On).
        /// </summary>
        public static List<Gpi> ConnectWindow(this List<Gpio> states, IEnumerable<Gpio> updates)
        {
            var changes = new List<Gpi>();
            foreach (var update in updates.TestStream())
            {
                var index = update.Number - 1;
                if (index >= states.Count || states[index].Status == update.Status)
                {
                    continue;
                }
                states[index] = update;
                var status = update.Status == Gpio.State.On ? Gpi.State.On : Gpi.State.Off;
                changes.Add(new Gpi(update.Number, status));
            }
            return changes;
        }

        /// <summary>
        /// Returns null when index is outside the list, when no input has the given number, or when
        /// the state is unchanged. Example: index 2 and number 5, with input 5 On, store Gpio(3,
        /// On) and return Gpi(3, On).
        /// </summary>
        public static Gpi TestStream(this List<Gpio> states, int index, GpiCollection inputs, int number)
        {
            if (states.Count <= index)
            {
                return null;
            }
            var input = inputs.GpiList.TestStream().FirstOrDefault(gpi => gpi.Number == number);
            if (input == null)
            {
                return null;
            }
            var status = input.Status == Gpi.State.On ? Gpio.State.On : Gpio.State.Off;
            if (states[index].Status == status)
            {
                return null;
            }
            var gpioNumber = index + 1;
            states[index] = new Gpio(gpioNumber, status);
            return new Gpi(gpioNumber, input.Status);
        }
    }
}
