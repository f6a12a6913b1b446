/*
 * Defines an assigner function shown as a path-processing script, passing fixed validity, unit and
 * LED settings to the base constructor along with the caller's arguments.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace Project
{
	public class ViewContextRegistryTree : PRIRORA.AssignerLib.AssignerFunction
	{
		public ViewContextRegistryTree(string urlList, PRIRORA.NetworkTypes.AssignerRegularity cancelInitialized,
									  int parentVersion, int childUrl, PRIRORA.NetworkTypes.ValueEventArgs userDataID)
		: base(urlList, cancelInitialized, parentVersion, childUrl,
			   DisplayAs.PathProcessingScript, userDataID, InputValidity.Variable, OutputValidity.Variable,
			   DisplayUnits.OneUnit, LedColourType.NoLed, true)
		{
		}

		/// <summary>
		/// Overrides the input handler with an empty body and no base call.
		/// </summary>
		protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs valEvArg)
		{
		}
	}
}
