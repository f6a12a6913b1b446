/*
 * GenerateNode creates a single pass-through function that forwards layer position values to its
 * displays unchanged. Values of any other type are dropped.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class ToolbarSite : Singleton<ToolbarSite>
    {
        #region "Methods"

        public void GenerateNode()
        {
            // The created function is not stored, and calling GenerateNode again creates another
            // function with the same id.
            new TouchedPathFunction("MasterTouchedPath");
        }
        #region FaderPath class
        sealed class TouchedPathFunction : AssignerFunction
        {
            public TouchedPathFunction(string functionId)
                : base(functionId, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsLayerPosition, new LayerPositionValueEventArgs(),
                InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
            }

            /// <summary>
            /// Pass the input straight through to the output
            /// </summary>
            /// <param name="e">Object containing path data to read</param>
            protected override void Input(ValueEventArgs e)
            {
                // The input is forwarded without a duplicate check, so a repeated value is sent to
                // the displays again.
                LayerPositionValueEventArgs pathData = e as LayerPositionValueEventArgs;
                if (pathData == null)
                {
                    return;
                }
                SendToDisplays(pathData); // pass the data straight through
            }
        }
        #endregion
        #endregion
    }
}
