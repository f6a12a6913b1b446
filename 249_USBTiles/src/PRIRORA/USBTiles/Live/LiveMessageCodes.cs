/*
 * Defines byte codes for Live USB messages: a software version query, LED intensity and colour
 * setters, and a bitmap display contrast setter.
 */
#region Using Directives
using System;
#endregion // Using Directives

namespace PRIRORA.USBTiles.Live
{
    public static class LiveMessageCodes
    {
        public const Byte USB_GET_SOFTWARE_VERSION = 3;

        public const Byte USB_SET_MONO_GLOBAL_INTENSITY = 20;
        public const Byte USB_SET_RGB_GLOBAL_INTENSITY = 23;
        public const Byte USB_SET_RGB_MAIN_COLOUR = 24;
        public const Byte USB_SET_RGB_ALT_COLOUR = 25;
        public const Byte USB_SET_RGB_LED = 26;

        public const Byte USB_SET_BITMAP_DISPLAY_CONTRAST = 39;
    }
}
