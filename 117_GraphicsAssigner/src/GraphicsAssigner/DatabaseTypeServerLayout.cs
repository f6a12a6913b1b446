/*
 * A grid-displayed function, with the legend "Sel", that passes path values
 * (RegularityRegularValueEventArgs) straight through to its displays and ignores every other value
 * type. Its initial value is the shared None/0 path.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class DatabaseTypeServerLayout : AssignerFunction
    {
        private static readonly RegularityRegularValueEventArgs noPath =
          new RegularityRegularValueEventArgs(AssignerRegularity.None, 0);

        public DatabaseTypeServerLayout(string name,
          AssignerRegularity regularity = AssignerRegularity.Regular,
          int regular = 0, int element = 0)
          : base(name,
                 regularity, regular, element,
                 DisplayAs.Grid, noPath, InputValidity.FullyValid)
        {
            AddLegend("Sel");
        }

        protected override void Input(ValueEventArgs e)
        {
            // Values of any other type are dropped silently.
            RegularityRegularValueEventArgs path = e as RegularityRegularValueEventArgs;
            if (path != null)
            {
                SendToDisplays(path);
            }
        }
    }
}
