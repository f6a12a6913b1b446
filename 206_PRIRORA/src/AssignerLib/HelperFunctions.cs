using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Static functions that don't really fit into either <see cref="AssignerFunction"/> or <see cref="AssignerControl"/>
    /// </summary>
    public static class HelperFunctions
    {
        /// <summary>
        /// Pass on Prepare event data from parent to child
        /// </summary>
        /// <param name="e">The original Prepare event</param>
        /// <param name="func">The child's function</param>
        /// <param name="passOnLegends">Whether to pass on short and long legends</param>
        /// <param name="passOnBaseColour">Whether to pass on the LED base colour</param>
        /// <param name="passOnOutputValidity">Whether to pass on output validity (forced to false if parent is read/write only)</param>
        /// <param name="passOnInputValidity">Whether to pass on input validity (forced to false if parent is read/write only)</param>
        public static void PassOnPrepareData(PrepareEventArgs e, AssignerFunction func, bool passOnLegends = false, bool passOnBaseColour = true, bool passOnOutputValidity = true, bool passOnInputValidity = true)
        {
            // Each setter is called with false and a single PrepareAgain follows, so the function
            // is re-prepared once after all changes.
            if (passOnInputValidity) func.SetInputValidity(e.InputValid, false);
            if (passOnOutputValidity) func.SetOutputValidity(e.OutputValid, false);
            func.SetDisplayUnits(e.DisplayUnits, false);
            if (passOnBaseColour) func.SetBaseColour(e.BaseColour, false);
            // Null legends from the parent are passed on as null rather than an empty array.
            if (passOnLegends) func.ReplaceLegends(e.Legends != null ? e.Legends.ToArray() : null, false);

            func.PrepareAgain();
        }
    }
}
