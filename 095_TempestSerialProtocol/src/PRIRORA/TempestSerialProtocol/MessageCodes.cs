/*
 * Holds one-byte message codes used for both requests and replies. The Commands helpers send a
 * code and treat a reply with the same code as its answer, so a reply repeats the request byte.
 * The values have gaps, such as between 0x6 and 0xA. Changing a value changes what is sent and
 * which incoming replies are accepted.
 */
namespace PRIRORA.TempestSerialProtocol
{
public class MessageCodes
{
   public const byte USB_GET_IS_TILE = 0x1;
   public const byte USB_GET_TILE_ID = 0x2;
   public const byte USB_GET_SOFTWARE_VERSION = 0x3;
   public const byte USB_PRINT_ERROR_CODE = 0x4;
   public const byte USB_INIT_TILE = 0x5;
   public const byte USB_RECONNECT_REQUIRED = 0x6;
   public const byte USB_START_DOWNLOAD_CMD = 0xA;
   public const byte USB_SEND_BLOCK_CMD = 0xB;
   public const byte USB_SAVE_DOWNLOAD_CMD = 0xC;
   public const byte USB_PROGRAM_ERROR = 0xD;
   public const byte USB_PROGRAM_DONE = 0xE;
   public const byte USB_RELOAD_FPGA = 0xF;
   /// <summary>
   /// The SendAndConfirm methods expect each of these three codes to come back with the sent value
   /// echoed, and they compare the two.
   /// </summary>
   public const byte USB_SEND_BLOCK_START_ADDR = 0x10;
   public const byte USB_SEND_BLOCK_TYPE_BYTE = 0x11;
   public const byte USB_SEND_BLOCK_LENGTH = 0x12;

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
   public const byte USB_SET_BITMAP_DISPLAY_INTENSITY = 0x26;
   public const byte USB_SET_ATTRACT_MODE_ON = 0x2A;
   public const byte USB_REQUEST_CONTROL_STATES = 0x2B;
   public const byte USB_INVERSE_DISPLAY = 0x2C;
}
}
