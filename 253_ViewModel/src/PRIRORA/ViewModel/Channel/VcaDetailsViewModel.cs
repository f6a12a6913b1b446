using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.ViewModel.Channel
{
	/// <summary>
	/// One VCA line of the details window: the bus line's controls bound under "VCADetails.", at the
	/// VCA's number.
	/// </summary>
	public class VcaDetailsViewModel : BusDetailsViewModel, ILoadsInAssignerScope
	{
		public int Number { get; set; }

		public void LoadInScope(AssignerScope assignerScope)
		{
			using (AssignerScope subAssignerScope = assignerScope.Extend("VCADetails."))
			{
				subAssignerScope.Index = Number;
				subAssignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
				{
					{Select, "SelectButton"},
					{Name, "Name"},
					{InOut, "InOutButton"},
					{Label, "ButtonLabel"}
				});
			}
		}
	}
}
