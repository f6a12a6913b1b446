/*
 * An LED-style assigner function that shows a list of integers. Callers push each new list through
 * SendValues. Input from the displays is ignored.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.IODevice.GenericControl
{
	internal class IntListAssignerFunction: AssignerFunction
	{
		/// <summary>
		/// One static empty list serves as the starting value for every instance.
		/// </summary>
		private static readonly IntListValueEventArgs EmptyValue = new IntListValueEventArgs(new List<int>());

		public IntListAssignerFunction(AssignerRegularity regularity): base(CreateFunctionId(regularity), DisplayAs.LED, EmptyValue, InputValidity.ANY_INPUT, OutputValidity.CONDITIONAL_OUTPUT, DisplayUnits.UNSPECIFIED, 0, true)
		{
		}

		private static FunctionId CreateFunctionId(AssignerRegularity regularity)
		{
			// The function name is the regularity's text with SYSTEM regularity and number 0, so
			// each regularity value maps to a single id.
			return new FunctionId((regularity.ToString()), AssignerRegularity.SYSTEM, 0, 0);
		}

		public void SendValues(IEnumerable<int> values)
		{
			// ToList copies the values, so later changes to the source sequence do not reach the
			// displays.
			SendToDisplays(new IntListValueEventArgs(values.ToList()));
		}

		protected override void Input(ValueEventArgs e)
		{
		}
	}
}
