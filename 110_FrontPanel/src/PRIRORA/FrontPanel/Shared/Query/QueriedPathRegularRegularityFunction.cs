/*
 * Holds one queried path, as a regularity and regular pair, and pushes it to the attached displays
 * each time it is set. The path starts as RegularAndRegularity.Empty and can only be changed
 * through SetQueriedPath, because Input ignores every value sent to the function. Callers can read
 * the path back, test whether it names a real path, or compare it with another path.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared.Query
{
    public class QueriedPathRegularRegularityFunction : AssignerFunction
    {
        RegularAndRegularity queriedPath = RegularAndRegularity.Empty;

        public QueriedPathRegularRegularityFunction(string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsRegularityAndRegular | DisplayAs.DisplayAsRegularityAndRegular, null, InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
        }

        public RegularAndRegularity CurrentRegularAndRegularity()
        {
            return queriedPath;
        }

        public void SetQueriedPath(RegularAndRegularity regularAndRegularity)
        {
            queriedPath = regularAndRegularity;
            // A null path is stored as is and shown as NotSet rather than as a regularity and
            // regular.
            RegularityRegularValueEventArgs e = (regularAndRegularity != null ? new RegularityRegularValueEventArgs(regularAndRegularity.Regularity, regularAndRegularity.Regular) : RegularityRegularValueEventArgs.NotSet);
            SendToDisplays(e);
        }

        public bool IsValidPath()
        {
            // A path counts as valid when either part is non-zero; a regularity and regular of 0
            // and 0 count as no path.
            return queriedPath != null && ((queriedPath.Regularity != 0) || (queriedPath.Regular != 0));
        }

        public bool IsQueriedPath(RegularAndRegularity regularAndRegularity)
        {
            // The static object.Equals treats two nulls as equal and a null against a path as
            // unequal; otherwise the path's own Equals decides.
            return Equals(queriedPath, regularAndRegularity);
        }
    }
}
