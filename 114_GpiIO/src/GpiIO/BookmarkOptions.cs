namespace PRIRORA.GpiIO
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.NetworkTypes.GpioLib;

    using Utils;

    #endregion

    /// <summary>
    ///     A class to provide some state updates to a <c>List</c> of Gpio
    /// </summary>
    public static class BookmarkOptions
    {
        #region Public Methods

        /// <summary>
        ///     Updates this list with the supplied <see cref="Gpio" /> states
        /// </summary>
        /// <param name="states">this list</param>
        /// <param name="changes">the new states</param>
        /// <returns>A list of the inputs whose state changed</returns>
        public static List<Gpi> EnablePane(this List<Gpio> states, IEnumerable<Gpio> changes)
        {
            // The result holds one Gpi per changed slot, in the order the changes were supplied;
            // an empty change set gives an empty list.
            List<Gpi> changed = new List<Gpi>();
            foreach (Gpio gpio in changes.LoadPage())
            {
                // Gpio numbers are one based, so number 1 maps to slot 0; a number past the end of
                // the list is skipped rather than growing it.
                int index = gpio.Number - 1;
                if (index < states.Count)
                {
                    // Only a real status change is recorded, so an unchanged or repeated entry
                    // produces no Gpi in the result.
                    if (states[index].Status != gpio.Status)
                    {
                        // update state of item
                        states[index] = gpio;

                        // inspect polarity
                        Gpi.State state = gpio.Status == Gpio.State.High ? Gpi.State.High : Gpi.State.Low;

                        // add to list
                        changed.Add(new Gpi(gpio.Number, state));
                    }
                }
            }

            return changed;
        }

        /// <summary>
        ///     uses a linq expression to update the value in the list based on querying the
        ///     source gpio collection for the value
        /// </summary>
        /// <param name="outputs">the list to be updated</param>
        /// <param name="index">the zero based index of the destination gpo</param>
        /// <param name="inputs">the source gpios</param>
        /// <param name="number">the number provided by the router in the event</param>
        /// <returns>the gpI </returns>
        public static Gpi LoadPage(
            this List<Gpio> outputs,
            int index,
            GpiCollection inputs,
            int number)
        {
            // A destination index beyond the output list is ignored and reported as no change.
            if (outputs.Count <= index)
            {
                return null;
            }

            // The router's source number is matched against the Gpi numbers, not against a list
            // position.
            Gpi source = inputs.GpiList.LoadPage().FirstOrDefault(gpi => gpi.Number == number);

            if (source == null)
            {
                return null;
            }

            // Any source status other than High becomes Low on the output, so an output only ever
            // leaves Unknown for High or Low.
            Gpio.State state = source.Status == Gpi.State.High ? Gpio.State.High : Gpio.State.Low;

            // Returning null when the state already matches lets callers skip the collection
            // rebuild and both notifications.
            if (outputs[index].Status == state)
            {
                return null;
            }

            // Output numbers stay one based, so destination index 2 becomes Gpio number 3.
            int gpioNumber = index + 1;
            outputs[index] = new Gpio(gpioNumber, state);
            return new Gpi(gpioNumber, source.Status);
        }

        #endregion
    }
}
