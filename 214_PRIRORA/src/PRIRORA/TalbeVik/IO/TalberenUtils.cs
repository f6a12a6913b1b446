using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik.IO
{
    /// <summary>
    /// Holds the device names and environment test for the TALBEREN deployment.
    /// </summary>
    public static class TalberenUtils
    {
        public const string DanteExpanderDeviceName = "TALBEREN LDE";
        /// <summary>
        /// True only when the process is neither on a console nor pretending to be on one.
        /// </summary>
        public static bool EnvironmentIsTalberen
        {
            get
            {
                bool productionOrDevelopment = !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole;
                return productionOrDevelopment;
            }
        }
        /// <summary>
        /// Port 2 gives "TALBEREN BRIDGE 2".
        /// </summary>
        public static string BridgeDeviceName(int portNumber)
        {
            return string.Format("TALBEREN BRIDGE {0}", portNumber);
        }
    }
}
