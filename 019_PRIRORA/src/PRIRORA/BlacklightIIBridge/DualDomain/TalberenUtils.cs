/*
 * Detects the Talberen environment and formats fixed device names for it.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    public static class TalberenUtils
    {
        public const string DanteExpanderDeviceName = "TALBEREN LDE";

        public static bool EnvironmentIsTalberen
        {
            // The result is true only when the process is neither on a console nor pretending to
            // be one.
            get { return !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole; }
        }

        /// <summary>
        /// For example, port 3 gives "TALBEREN BRIDGE 3".
        /// </summary>
        public static string BridgeDeviceName(int portNumber)
        {
            return string.Format("TALBEREN BRIDGE {0}", portNumber);
        }
    }
}
