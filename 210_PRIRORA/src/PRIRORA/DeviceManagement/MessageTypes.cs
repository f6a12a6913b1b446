namespace PRIRORA.DeviceManagement
{
	/// <summary>
	/// Message code of the mono LED messages (MonoLed): the mono LED code of MessageCodes, its first
	/// payload byte a TileMessageAction saying which of the LED's settings follows.
	/// </summary>
	public static class MessageTypes
	{
		public const byte AccResponseMessage = MessageCodes.USB_SET_MONO_LED;
	}
}
