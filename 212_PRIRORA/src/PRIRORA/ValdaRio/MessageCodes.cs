/// <summary>
/// The following are exact duplicates of code on the Tempest Adam.
/// They are used for communication with the Tempest Adam.
/// </summary>
namespace PRIRORA.ValdaRio
{
    public static class MessageCodes
    {
        /// <summary>
        /// Each command code is a byte constant, so it fits in a single byte of a packet, and as a
        /// const it is compiled into any caller; changing a value here means rebuilding every
        /// caller.
        /// </summary>
        public const byte USB_GET_IS_TILE = 0x01;
        public const byte USB_GET_TILE_ID = 0x02;
        /// <summary>
        /// The value of the error code is returned as a Hex 16 Bit binary value
        /// </summary>
        public const byte USB_PRINT_ERROR_CODE = 0x04;
        /// <summary>
        /// Codes are not contiguous (0x03, 0x07, 0x08 and others are absent), so a code cannot be
        /// checked by range alone.
        /// </summary>
        public const byte USB_INIT_TILE = 0x05;
        public const byte USB_RECONNECT_REQUIRED = 0x06;
        public const byte USB_DISCONNECT = 0x09;
        public const byte USB_START_DOWNLOAD_CMD = 0x0A;
        public const byte USB_SEND_BLOCK_CMD = 0x0B;
        public const byte USB_SAVE_DOWNLOAD_CMD = 0x0C;
        public const byte USB_PROGRAM_ERROR = 0x0D;
        public const byte USB_PROGRAM_DONE = 0x0E;
        public const byte USB_RELOAD_FPGA = 0x0F;
        public const byte USB_START_FIRMWARE_UPDATE = 0x10;
        public const byte USB_SEND_BLOCK_TYPE_BYTE = 0x11;
        public const byte USB_SEND_BLOCK_LENGTH = 0x12;
        public const byte USB_MONO_LED_EXTENDED_CMD_SET = 0x13;
        /// <summary>
        /// These three sub-codes reuse the values 0x01 to 0x03, and 0x01 and 0x02 also belong to
        /// USB_GET_IS_TILE and USB_GET_TILE_ID, so they can only be told apart by where they sit,
        /// after USB_MONO_LED_EXTENDED_CMD_SET.
        /// </summary>
        public const byte USB_MONO_LED_EXTENDED_CMD_SET_MONO_LED = 0x01;
        public const byte USB_MONO_LED_EXTENDED_CMD_SET_MONO_LED_MAIN_LEVEL = 0x02;
        public const byte USB_MONO_LED_EXTENDED_CMD_SET_MONO_LED_ALT_LEVEL = 0x03;
        public const byte USB_SET_MONO_GLOBAL_INTENSITY = 0x14;
        public const byte USB_SET_MONO_LED = 0x15;
        public const byte USB_SET_MONO_LED_WORD = 0x16;
        public const byte USB_DO_FLASH = 0x1B;
        public const byte USB_SET_BITMAP_DISPLAY = 0x1C;
        public const byte USB_SET_FADER_MOTOR_ENABLE = 0x1D;
        public const byte USB_SET_FADER_POSITION = 0x1E;
        public const byte USB_SET_FADER_MOVE_THRESHOLD = 0x1F;
        public const byte USB_DO_FADER_TOUCH_EVENT = 0x20;
        public const byte USB_DO_FADER_POSITION_EVENT = 0x21;
        public const byte USB_DO_SWITCH_EVENT = 0x22;
        public const byte USB_DO_ENCODER_TOUCH_EVENT = 0x23;
        public const byte USB_DO_ENCODER_DELTA_EVENT = 0x24;
        /// <summary>
        /// The ErrorCodes constants are ushort, which matches the 16-bit error value carried by
        /// USB_PRINT_ERROR_CODE.
        /// </summary>
        public const byte USB_SET_RGB_FLAG_INTENSITY = 0x25;
        public const byte USB_SET_BITMAP_DISPLAY_INTENSITY = 0x26;
        public const byte USB_SET_RGB_TRANSITION_TIME = 0x28;
        public const byte USB_SET_RGB_TRANSITION_COLOUR = 0x29;
        public const byte USB_REQUEST_CONTROL_STATES = 0x2B;
        public const byte USB_INVERSE_DISPLAY = 0x2C;
        public const byte USB_SET_BITMAP_DISPLAY_N_CONTRAST = 0x2D;      //  SPN V4
        /// <summary>
        /// USB_SET_RGB_OEN and USB_SET_BITMAP_DISPLAY_N_CONTRAST share 0x2D, so a switch over these
        /// constants cannot use both as case labels, and a received 0x2D cannot be mapped back to
        /// one name without other context.
        /// </summary>
        public const byte USB_SET_RGB_OEN = 0x2D;        //  needed to support SPC V4
        /// <summary>
        /// The parentheses from here on do not change the values; they are ordinary byte constants
        /// like those above.
        /// </summary>
        public const byte USB_DO_FADER_POSITION_REACHED_EVENT = (0x33);
        public const byte USB_DO_BACKSTOP_PFL_DETECT_EVENT = (0x34);
        public const byte USB_SET_RGB_MAIN_COLOUR_EX = (0x38);
        public const byte USB_SET_RGB_ALT_COLOUR_EX = (0x39);
        public const byte USB_SET_RGB_TRANSITION_COLOUR_EX = (0x3A);
        public const byte USB_SET_RGB_LED_EX = (0x3B);
        public const byte USB_SET_HIBERNATION = (0x47);
        public const byte USB_GET_SOFTWARE_VERSION_INT = (0x4B);
        public const byte USB_GET_HW_VERSION = (0x4E);
        public const byte USB_START_FADER_TOUCH_CALIBRATION = (0x54);
        public const byte USB_FADER_TOUCH_CALIBRATION_DONE = (0x55);
        public const byte USB_UPDATE_COMP_METER_POSITION = (0x5B);
        public const byte USB_SET_COMP_METER_BACKLIGHT = (0x5C);
        public const byte USB_CALIBRATE_COMP_METER_POSITION = (0x5D);
        /// <summary>
        /// USB_CMD_ID_ACK is declared alongside the other codes and shares the same one-byte space
        /// as the command codes.
        /// </summary>
        public const byte USB_CMD_ID_ACK = (0x63);
        public const byte USB_RGB_DISPLAY_GRAPHICS = 0x64;
        public const byte USB_SEND_16BIT_RGB_BMP_BLOCK = 0x65;
        public const byte USB_SEND_GRAPHICS_OBJECT_VALUES = 0x66;
        public const byte USB_SEND_MOUSE_CONTROL = (0x69);
        public const byte USB_SEND_KEYBOARD_CONTROL = (0x6A);
        public const byte USB_SEND_SPCP_DATA = (0x6B);
        public const byte USB_RECEIVE_SPCP_DATA = (0x6C);

        /// <summary>
        /// These lengths are int rather than byte so they can be used directly as array sizes or
        /// counts; the fader position packet is one byte longer than the touch packet.
        /// </summary>
        public const int FaderPositionExtendedPacketLen = 4;       // 4 byte packet
        public const int FaderTouchExtendedPacketLen = 3;          // 3 byte packet

        /// <summary>
        /// Two Data values (Type, Level) sent in Packets above indicating Level belongs to Fader
        /// </summary>
        public const int FaderTypeId = 0x00;

        /// <summary>
        /// Two Data values (Type, Level) sent in Packets above indicating Level belongs to Absolute Encoder
        /// </summary>
        public const int AbsEncoderTypeId = 0x01;
    };
}
