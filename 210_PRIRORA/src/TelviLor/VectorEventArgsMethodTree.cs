using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace PRIRORA.TelviLor
{

    /// <summary>
    /// Fixes the display and LED settings so subclasses supply only name, regularity and the two
    /// numbers.
    /// </summary>
    abstract class VectorEventArgsMethodTree : AssignerFunction
    {
        /// <summary>
        /// Every function made here shows one legend and one value, in general units, with
        /// orange-green LEDs.
        /// </summary>
        public VectorEventArgsMethodTree(string outputCollection, AssignerRegularity childWrapper, int previousLine, int logCollection)
            : base(outputCollection, childWrapper, previousLine, logCollection,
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
