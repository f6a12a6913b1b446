/*
 * An assigner function with no behaviour of its own. Its constructor passes the identifying
 * arguments through unchanged and fixes the remaining settings: a writable button with automatic
 * output, no units, a green LED, a null argument and a final true flag.
 */
namespace USBTiles
{
    using PRIRORA.AssignerLib;

    using PRIRORA.NetworkTypes;

    internal class TreeNodeInfoConditionInfo : AssignerFunction
    {
        public TreeNodeInfoConditionInfo(
            string addinName,
            AssignerRegularity recordStartDirection,
            int inputPriority,
            int inputFunctionIndex)
            : base(
                addinName,
                recordStartDirection,
                inputPriority,
                inputFunctionIndex,
                DisplayAs.Button,
                null,
                InputValidity.Writable,
                OutputValidity.Automatic,
                DisplayUnits.None,
                LedColourType.Green,
                true)
        {
        }
    }
}
