/*
 * An assigner function displayed as project status, with no input or output validation, count
 * units and a green LED. Because Input is overridden to do nothing, incoming values are discarded
 * and its value starts from the supplied initial value.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib
{
    public class ProjectStatusAssignerFunction : AssignerFunction
	{
		public ProjectStatusAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, ValueEventArgs initialValue)
				: base(name, regularity, regular, index, DisplayAs.ProjectStatus, initialValue,
					   InputValidity.ValidateNone, OutputValidity.ValidateNone, DisplayUnits.DisplayCounts,
					   LedColourType.LedGreen, true)
		{ }

        /// <summary>
        /// The overridden Input method. Input is ignored.
        /// </summary>
        /// <param name="valEvArg"></param>
        protected override void Input(ValueEventArgs valEvArg)
        {
        }
	} //End Class = ProjectStatusAssignerFunction
}
