/*
 * Forwards each input this integer-display, input-only assigner function receives to the handler
 * given at construction, passing on the regularity and regular number carried by the event
 * arguments.
 */
#region Using Directives

using System;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;

#endregion


namespace AudioServer
{
	internal class ConnectionHelper : AssignerFunction
	{
		readonly Action<AssignerRegularity, int> valueHandler;
		
		public ConnectionHelper (string name, AssignerRegularity regularity, int regular, int index, Action<AssignerRegularity, int> handler)
			: base (name, regularity, regular, index, DisplayAs.DisplayAsInt,
				null, InputValidity.InputValid, OutputValidity.OutputInvalid, DisplayUnits.DisplayUnitsUnknown,
				LedColourType.White, true)
		{ 
            valueHandler = handler;
			AddLegend("LisaSelectedPath");
		}

		protected override void Input (ValueEventArgs e)
		{ 
			// Only regularity/regular arguments carry what the handler needs; any other argument
			// type fails an assertion and the input is dropped.
			var arguments = e as RegularityRegularValueEventArgs;
			if(arguments == null)
			{ 
				PriroraAssert.Fail ("Incorrect ValueEventArgs: " + e);
				return;
			}
			valueHandler(arguments.Regularity, arguments.Regular);
		}
	}
}
