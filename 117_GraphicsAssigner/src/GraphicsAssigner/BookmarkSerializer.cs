/*
 * Assigner function that only pushes a list of numbered tile names to its displays. Control input
 * is ignored, so the names change only when ShowBookmark is called.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class BookmarkSerializer : AssignerFunction
    {
        #region Constructor
        public BookmarkSerializer(string functionName)
            : base(functionName, AssignerRegularity.DisplaySelection, 0, 0, DisplayAs.VisibleControlNames, null,
                   InputValidity.EncoderInput, OutputValidity.SingleOutput, DisplayUnits.Percentage,
                   LedColourType.Black, true)
        { }
        #endregion

        public void ShowBookmark(List<System.Tuple<int, string>> names)
        {
            // The whole list is sent as a single event rather than one event per name.
            SendToDisplays(new TileNamesValueEventArgs(names));
        }

        protected override void Input(ValueEventArgs value)
        {
        }
    }
}
