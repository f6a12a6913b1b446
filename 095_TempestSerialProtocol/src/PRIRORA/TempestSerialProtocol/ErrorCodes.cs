/*
 * Holds ten device error codes as ushort constants, with consecutive values from 404 to 413. The
 * class has only these constants, so code refers to them as ErrorCodes members without creating an
 * instance.
 */
namespace PRIRORA.TempestSerialProtocol
{
public class ErrorCodes
{
   public const ushort ERROR_CODE_INVALID_USB_COMMAND = 404;
   public const ushort ERROR_CODE_INVALID_RGB_LED_NUMBER = 405;
   public const ushort ERROR_CODE_INVALID_MONO_LED_NUMBER = 406;
   public const ushort ERROR_CODE_INVALID_DISPLAY_NUMBER = 407;
   public const ushort ERROR_CODE_INVALID_FADER_NUMBER = 408;
   public const ushort ERROR_CODE_INVALID_PAGE_NUMBER = 409;
   public const ushort ERROR_CODE_CANNOT_OPEN_FLASH_DEVICE = 410;
   public const ushort ERROR_CODE_CANNOT_GET_FLASH_INFO = 411;
   public const ushort ERROR_CODE_PROGRAM_ERROR = 412;
   public const ushort ERROR_CODE_USB_RX_PACKET_ERROR = 413;
}
}
