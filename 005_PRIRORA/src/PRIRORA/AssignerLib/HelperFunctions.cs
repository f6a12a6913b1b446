/*
 * Copies chosen fields of a PrepareEventArgs onto an AssignerFunction, calling each setter with
 * false, and finishes with one PrepareAgainNoDisplay call after all the fields are set.
 */
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    public static class HelperFunctions
    {
        public static void PassOnPrepareData(
            PrepareEventArgs e, AssignerFunction func, 
            bool passOnLegends = false, bool passOnBaseColour = true,
            bool passOnOutputValidity = true, bool passOnInputValidity = true)
        {
            if (passOnInputValidity)
            {
                func.SetInputValidity(e.InputValid, false);
            }

            if (passOnOutputValidity)
            {
                func.SetOutputValidity(e.OutputValid, false);
            }

            // Display units are copied unconditionally; no flag controls them.
            func.SetDisplayUnits(e.DisplayUnits, false);

            if (passOnBaseColour)
            {
                func.SetBaseColour(e.BaseColour, false);
            }
            if (passOnLegends)
            {
                // ToArray gives the function its own copy of the legends, while null legends are
                // passed on as null.
                func.ReplaceLegends(e.Legends?.ToArray(), false);
            }
            func.PrepareAgainNoDisplay();
        }
    }
}
