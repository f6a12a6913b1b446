/*
 * Abstract assigner function that fixes every display, validity, unit and LED setting. Subclasses
 * choose only the name, regularity and index.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace PRIRORA.TelviLor
{

    abstract class VectorEventArgsMethodTree : AssignerFunction
    {
        /// <summary>
        /// Always displays as an integer or real value, with valid input and output, unknown units
        /// and an orange LED.
        /// </summary>
        public VectorEventArgsMethodTree(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index,
            DisplayAs.DisplayAsIntReal,
            null,
            InputValidity.InputValid,
            OutputValidity.OutputValid,
            DisplayUnits.DisplayUnitsUnknown,
            LedColourType.Orange,
            true)
        {

        }
    }
}
