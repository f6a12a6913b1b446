/*
 * Assigner function that only displays a list of paths: inputs are ignored, and ChangeStore
 * converts the given regularity and regular pairs into path identifiers, in the same order, and
 * sends them to the displays.
 */
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

using PathListValue = PRIRORA.NetworkTypes.PathListValueEventArgs;
using PathId = PRIRORA.NetworkTypes.PathListValueEventArgs.PathId;

namespace AudioServer
{
    internal class DirectoryStack : AssignerFunction
    {

        private static readonly PathListValue emptyValue = new PathListValue();

        private static readonly string[] legends = { "PA", "ProdAuto Control" };



        public DirectoryStack(string name, AssignerRegularity regularity, int regular)
            : base(
            name, regularity, regular, 0, DisplayAs.DisplayAsPathList, emptyValue,
            InputValidity.InputInvalid,
            OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Black, true)
        {
            this.AddLegends(legends);

            
        }
        protected override void Input(ValueEventArgs e)
        {
            // Not supposed to get any inputs
        }


        public void ChangeStore(RegularAndRegularity[] paths)
        {
            PathListValue value;

            // An empty array sends the shared static empty value instead of building a new list; a
            // null array throws on Length.
            if (paths.Length == 0)
            {
                value = emptyValue;
            }
            else
            {
                value = new PathListValue(paths.Select(o => new PathId(o.Regularity, o.Regular)).ToList());
            }

            this.SendToDisplays(value);
        }


    }
}
