using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
    public partial class DisplayFunction
    {
        /// <summary>
        /// The constructor the named one chains to (no file holds it): the display string, and the
        /// alternative one when given, as a string list that the function shows but never takes as
        /// input.
        /// </summary>
        public DisplayFunction(FunctionId functionId, string displayString, string altDisplayString = null,
            LedColourType baseColour = LedColourType.Red)
            : base(functionId, DisplayAs.DisplayAsStringList,
                new StringListValueEventArgs(altDisplayString == null
                    ? new List<string> { displayString }
                    : new List<string> { displayString, altDisplayString }),
                InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, baseColour, true)
        {
            AddLegends(urlDisposed);
        }
    }
}
