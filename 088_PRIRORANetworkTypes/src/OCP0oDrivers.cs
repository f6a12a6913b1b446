/*
 * Defines layout, text box and message sub-mode values for a monitor display.
 */
namespace PRIRORA.NetworkTypes
{
    public enum OcMonitorDisplayLayoutMode
    {
        Intro = 0,
        Selector = 1,
        Message = 0x80,
        /// <summary>
        /// ScreenSaver is Message + 1, which is 0x81 (129), and it moves if Message changes.
        /// </summary>
        ScreenSaver = Message + 1
    };

    public enum OcMonitorDisplayTextBoxMode
    {
        Dim = 0,
        Lit,
        Inverted
    };

    public enum OcMonitorMessageSubModes
    {
        Blank = 0,
        WaitingForConfig = 1,
        AllBlank = 255
    };
}
