/*
 * Assigner function for a tile control, shown as a percent destination with its LED off; every
 * base setting except name, regularity, tile and control number is fixed.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.USBTiles
{
	internal class PercentDestinationFunction : AssignerFunction
	{
		public PercentDestinationFunction(string name, AssignerRegularity regularity,
			int tileNumber, int controlNumber)
			: base(name, regularity, tileNumber, controlNumber, DisplayAs.Destination, null,
				NetworkTypes.InputValidity.Definite, NetworkTypes.OutputValidity.Possible,
				NetworkTypes.DisplayUnits.Percent,
				NetworkTypes.LedColourType.Off, true)
		{
		}
	}
}
