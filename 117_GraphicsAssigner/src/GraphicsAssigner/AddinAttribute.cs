/*
 * Shows a text display built from another function's legend. A private helper control is bound by
 * name to that function, and each time the helper is prepared its base colour is copied here and
 * its longest legend is put into a format string and sent to this function's displays.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
	public class AddinAttribute :
        AssignerFunction
    {
		#region Constructors

		public AddinAttribute(string name, AssignerRegularity regularity, int regular,
			int index, string functionName, AssignerFunctionLocation location, string format)
			: base(name, regularity, regular, index, DisplayAs.TextDisplay,
			emptyText, InputValidity.NotValid, OutputValidity.Valid, DisplayUnits.NoUnits, LedColourType.NoLed, true)
		{
            legendFormat = format;
			helperControl = new AutoEventAssignerControl(name + "_HelperCtrl", AssignerRegularity.Internal, 0, 0);
			helperControl.PrepareChanged += OnPrepareChanged;
            AddLegend("FmLg");

			// The handler is attached before this call, so any prepare event raised once the
			// helper is bound reaches OnPrepareChanged.
			Assigner.TheAssigner.AssignByName(helperControl, functionName, regularity, regular, index, location);
		}

		#endregion

		#region Private Fields

		private static readonly TextValueEventArgs emptyText = new TextValueEventArgs(string.Empty);

		private void OnPrepareChanged(object sender, PrepareEventArgs e)
		{
			SetBaseColour(e.BaseColour, true);

			// The format takes the longest legend as {0}. For example, a format of "[{0}]" with a
			// longest legend of "MIX" sends "[MIX]".
			string newValue = string.Format(legendFormat, e.LongestLegend());
			SendToDisplays(new TextValueEventArgs(newValue));
		}

        #endregion

        #region Private Properties
        private readonly AutoEventAssignerControl helperControl;
        private readonly string legendFormat;
        #endregion

        protected override void Input(ValueEventArgs e)
        {

        }
    }
}
