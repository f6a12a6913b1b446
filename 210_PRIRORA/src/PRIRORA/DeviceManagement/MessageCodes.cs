/*
 * Defines the one-byte command identifiers for the USB link, grouped into numeric ranges by
 * feature with unused values between the groups.
 */
namespace PRIRORA.DeviceManagement
{
	/// <summary>
	/// These byte values are message-codes used for communication over the USB link.
	/// </summary>
	public static class MessageCodes
	{
		#region public constants

		/// <summary>
		/// Codes 1 to 6 identify the tile, report its software version and error codes, and handle
		/// initialisation and reconnection.
		/// </summary>
		public const byte USB_GET_IS_TILE = 1;
		public const byte USB_GET_TILE_ID = 2;
		public const byte USB_GET_SOFTWARE_VERSION = 3;
		public const byte USB_PRINT_ERROR_CODE = 4;
		public const byte USB_INIT_TILE = 5;
		public const byte USB_RECONNECT_REQUIRED = 6;
	
		/// <summary>
		/// Codes 10 to 18 cover starting, sending, saving and finishing a download, plus reloading
		/// the FPGA. Values 16 to 18 describe a block's start address, type and length.
		/// </summary>
		public const byte USB_START_DOWNLOAD_CMD = 10;
		public const byte USB_SEND_BLOCK_CMD = 11;
		public const byte USB_SAVE_DOWNLOAD_CMD = 12;
		public const byte USB_PROGRAM_ERROR = 13;
		public const byte USB_PROGRAM_DONE = 14;
		public const byte USB_RELOAD_FPGA = 15;
		public const byte USB_SEND_BLOCK_START_ADDR = 16;
		public const byte USB_SEND_BLOCK_TYPE_BYTE = (17);
		public const byte USB_SEND_BLOCK_LENGTH = (18);

		/// <summary>
		/// Codes 21 and 22 set mono LEDs one at a time or as a whole word.
		/// </summary>
		public const byte USB_SET_MONO_LED = 21;
		public const byte USB_SET_MONO_LED_WORD = 22;

		public const byte USB_DO_FLASH = 27;

		/// <summary>
		/// Codes 28 to 44 set displays and faders and report control events, with 37 and 39 to 41
		/// left unassigned.
		/// </summary>
		public const byte USB_SET_BITMAP_DISPLAY = 28;
		public const byte USB_SET_FADER_MOTOR_ENABLE = 29;
		public const byte USB_SET_FADER_POSITION = 30;
		public const byte USB_SET_FADER_MOVE_THRESHOLD = 31;
		public const byte USB_DO_FADER_TOUCH_EVENT = 32;
		public const byte USB_DO_FADER_POSITION_EVENT = 33;
		public const byte USB_DO_SWITCH_EVENT = 34;
		public const byte USB_DO_ENCODER_TOUCH_EVENT = 35;
		public const byte USB_DO_ENCODER_DELTA_EVENT = 36;
		public const byte USB_SET_BITMAP_DISPLAY_INTENSITY = 38;
		public const byte USB_SET_ATTRACT_MODE_ON = 42;
		public const byte USB_REQUEST_CONTROL_STATES = 43;
		public const byte USB_INVERSE_DISPLAY = 44;

		#endregion



	}
}
