/*
 * Shows a list of strings read-only: control input is ignored, and SendValue wraps a new list and
 * passes it to SendToDisplays for the connected controls.
 */
using System.Collections.Generic;

using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
	public class ReadonlyStringListAssignerFunction : AssignerFunction
	{
		public ReadonlyStringListAssignerFunction(FunctionId functionId, StringListValueEventArgs initialValue = null, string[] legends = null)
			: base(functionId, DisplayAs.StringList, initialValue,
				   InputValidity.XXXXXdisabled, OutputValidity.XXXXXenabled, DisplayUnits.Absolute,
				   LedColourType.ColourRed, true)
		{
			if (legends != null)
			{
				AddLegends(legends);
			}
		}

		/// <summary>
		/// Builds a FunctionId from the four parts, then defers to the FunctionId constructor.
		/// </summary>
		public ReadonlyStringListAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, StringListValueEventArgs initialValue = null, string[] legends = null)
			: this(new FunctionId(name, regularity, regular, index), initialValue, legends)
		{
		}

		/// <summary>
		/// Empty on purpose: the constructor passes disabled input validity, so control input
		/// changes nothing.
		/// </summary>
		protected internal override void Input(ValueEventArgs e)
		{
		}

		public void SendValue(List<string> newStringList)
		{
			SendToDisplays(new StringListValueEventArgs(newStringList));
		}
	}
}
