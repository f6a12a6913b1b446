/*
 * Defines an assigner function with no function id whose input and output are both forbidden; it
 * ignores input values and, after the base prepare-data collation, calls ResetTouch on the
 * prepared data.
 */
namespace PRIRORA.AssignerLib;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

internal class SolutionSerializer : AssignerFunction
{
    internal SolutionSerializer()
        : base(
            CommonFunctionIds.NoFunctionId,
            DisplayAs.Ragged,
            null,
            InputValidity.Forbidden,
            OutputValidity.Forbidden,
            DisplayUnits.Percent,
            LedColourType.Forbidden,
            true
        )
    {
    }

    protected internal override void Input
        (
            ValueEventArgs e
        ) { }

    protected override void CollatePrepareData()
    {
        base.CollatePrepareData();

        ResetTouch(PrepareData);
    }
}
