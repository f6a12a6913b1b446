namespace PRIRORA.ValdaRio
{
    /// <summary>
    /// Numeric codes the device reports, kept as ushort so each fits the 16-bit value sent with
    /// USB_PRINT_ERROR_CODE. Codes run from 404 to 420 with gaps at 414, 415 and 419, so a new code
    /// must not reuse a number another one already has.
    /// </summary>
    public static class ErrorCodes
    {
        /// <summary>
        /// Invalid USB Command received
        /// </summary>
        public const ushort ERROR_CODE_INVALID_USB_COMMAND = 404;

        /// <summary>
        /// Invalid RGB LED number received
        /// </summary>
        public const ushort ERROR_CODE_INVALID_RGB_LED_NUMBER = 405;

        /// <summary>
        /// Invalid mono LED number received
        /// </summary>
        public const ushort ERROR_CODE_INVALID_MONO_LED_NUMBER = 406;

        /// <summary>
        /// Invalid display number received
        /// </summary>
        public const ushort ERROR_CODE_INVALID_DISPLAY_NUMBER = 407;

        /// <summary>
        /// Invalid fader number received
        /// </summary>
        public const ushort ERROR_CODE_INVALID_FADER_NUMBER = 408;

        /// <summary>
        /// Invalid page number received for flash device
        /// </summary>
        public const ushort ERROR_CODE_INVALID_PAGE_NUMBER = 409;

        /// <summary>
        /// Unable to open the flash device
        /// </summary>
        public const ushort ERROR_CODE_CANNOT_OPEN_FLASH_DEVICE = 410;

        /// <summary>
        /// Unable to get the flash device memory info
        /// </summary>
        public const ushort ERROR_CODE_CANNOT_GET_FLASH_INFO = 411;

        /// <summary>
        /// An error has been reported by the Programmer
        /// </summary>
        public const ushort ERROR_CODE_PROGRAM_ERROR = 412;

        /// <summary>
        /// There is an error in the command received at the tile
        /// </summary>
        public const ushort ERROR_CODE_USB_RX_PACKET_ERROR = 413;

        /// <summary>
        /// A connection problem was detected
        /// </summary>
        public const ushort ERROR_CODE_CONNECTION_ERROR = 416;

        /// <summary>
        /// Invalid RGB LED type received
        /// </summary>
        public const ushort ERROR_CODE_INVALID_RGB_TYPE = 417;
        /// <summary>
        /// Sits between 417 and 420 and has no summary of its own, so its meaning comes only from
        /// its name and where it is reported.
        /// </summary>
        public const ushort ERROR_CODE_INVALID_RESISTANCE_SATURATION = 418;

        /// <summary>
        /// Unable to Send or Receive Graphics to tile
        /// </summary>
        public const ushort ERROR_CODE_GRAPHICS_ERROR = 420;
    }
}
