/*
 * Base for the serial port commands, holding the host they query and send requests to.
 */
namespace PRIRORA.TempestDante.IODevice
{
    abstract class SerialPortCmdBase
    {
        protected readonly NodeListOutlineAttribute serialConnectionHost;

        protected SerialPortCmdBase(NodeListOutlineAttribute serialConnectionHost)
        {
            this.serialConnectionHost = serialConnectionHost;
        }
    }
}
