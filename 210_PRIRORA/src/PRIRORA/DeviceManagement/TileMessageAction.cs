namespace PRIRORA.DeviceManagement
{
	/// <summary>
	/// What a mono LED message (MessageTypes.AccResponseMessage) sets: the LED's value, its main
	/// level or its alternative level. No file gives the values: they are this project's own.
	/// </summary>
	public enum TileMessageAction : byte
	{
		SetMonoLedValue = 0,
		SetMonoLedMainLevel = 1,
		SetMonoLedAltLevel = 2,
	}
}
