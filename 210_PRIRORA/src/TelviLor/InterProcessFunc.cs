/*
 * Adds no behaviour of its own and only fixes the base AssignerFunction settings for a pipe
 * function.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TelviLor
{
    /// <summary>
    /// Pipe func for sending inter-process messages to the host
    /// </summary>
    internal class InterProcessFunc : AssignerFunction
    {
        /// <summary>
        /// Passes pipe display, no initial value, unvalidated input and output, default units and
        /// colour, and true for the last base flag.
        /// </summary>
        public InterProcessFunc(
            string name, 
            AssignerRegularity regularity, 
            int regular, 
            int index) : 
            base(
                name, 
                regularity, 
                regular, 
                index, 
                DisplayAs.DISPLAY_AS_PIPE_FUNC, 
                null, 
                InputValidity.INPUT_UNVALIDATED,
                OutputValidity.OUTPUT_UNVALIDATED, 
                DisplayUnits.DISPLAY_UNITS_DEFAULT, 
                LedColourType.COLOUR_DEFAULT, 
                true)
        {
        }
    }
}
