/*
 * Defines an assigner function fixed as a red toggle indicator in ratio units, where callers
 * choose only the ID, regularity, output index and instance number, and an interface for handling
 * a tile disconnect.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace USBTiles
{
    class BitmapAttributeDatabaseEditor : AssignerFunction
    {
        public BitmapAttributeDatabaseEditor(string outputID, AssignerRegularity regularity, int outputIndex, int instanceNumber) :
            base(outputID, regularity, outputIndex, instanceNumber, DisplayAs.Indicator, null, InputValidity.Toggle, OutputValidity.Toggle, DisplayUnits.Ratio, LedColourType.Red, true)
        {
        }
    }
	
	internal interface BitmapDatabaseEditor
	{
		void HandleTileDisconnect();
	}
}
