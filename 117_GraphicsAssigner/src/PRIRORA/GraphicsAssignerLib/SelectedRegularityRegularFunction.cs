/*
 * Echoes each RegularityRegularValueEventArgs input to its displays unchanged, under the legend
 * "Sel". The default shown value is PerChan regular 0, and the function defaults to PerConsole,
 * regular 0, index 0.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
	public class SelectedRegularityRegularFunction : AssignerFunction
	{
		/// <summary>
		/// One shared static instance serves as the default for every function of this type.
		/// </summary>
		static readonly RegularityRegularValueEventArgs DefaultValue = new RegularityRegularValueEventArgs(AssignerRegularity.PerChan, 0);

		public SelectedRegularityRegularFunction(string functionName, AssignerRegularity functionRegularity = AssignerRegularity.PerConsole, int functionRegular = 0, int functionIndex = 0)
			 : base(functionName, functionRegularity, functionRegular, functionIndex, DisplayAs.DisplayAsRegularityAndRegular, DefaultValue, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
		{
			AddLegend("Sel");
		}


		protected override void Input(ValueEventArgs e)
		{
			var aData = e as RegularityRegularValueEventArgs;
			// Args of any other type are dropped without a display update.
			if(aData != null)
				SendToDisplays(aData);
		}
	}
}
