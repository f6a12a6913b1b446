/*
 * Holds the shared flag that lets only one internal card firmware update run at a time.
 */
using PRIRORA.AudioEngineLib.UsbBlaster;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using OHM = OpenHardwareMonitor.Hardware;


namespace AudioEngine
{
    internal class AddinSerializer
    {
        public static int nameToken;
    }
}
