namespace PRIRORA.DeviceManagement
{
	/// <summary>
	/// Message codes of a tile's analogue meters (AnalogueMeter): the needle position and the
	/// backlight level, each followed by the meter number and one byte. No file gives the values:
	/// they are this project's own, beside the comp meter calibration code (93) that
	/// TileAnalogueMeterCalibrator sends.
	/// </summary>
	public enum TempestMessageType : byte
	{
		AnalogueMeterControl = 91,
		AnalogueMeterBacklightControl = 92,
	}
}
