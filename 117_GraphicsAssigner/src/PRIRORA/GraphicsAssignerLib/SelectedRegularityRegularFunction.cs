using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
	/// <summary>
	/// Echoes any regularity/regular input straight to its displays, with legend "Sel".
	/// </summary>
	public class SelectedRegularityRegularFunction : AssignerFunction
	{
		static readonly RegularityRegularValueEventArgs DefaultValue = new RegularityRegularValueEventArgs(AssignerRegularity.Path, 0);

		public SelectedRegularityRegularFunction(string functionName, AssignerRegularity functionRegularity = AssignerRegularity.PathAllLocations, int functionRegular = 0, int functionIndex = 0)
			 : base(functionName, functionRegularity, functionRegular, functionIndex, DisplayAs.RegularityRegular, DefaultValue, InputValidity.ValidOnlyAtDestination, OutputValidity.ValidOnlyAtDestination, DisplayUnits.DimensionLess, LedColourType.NotLed, true)
		{
			AddLegend("Sel");
		}


		protected override void Input(ValueEventArgs e)
		{
			var aData = e as RegularityRegularValueEventArgs;
			if(aData != null)
				SendToDisplays(aData);
		}
	}
}
