/*
 * Acts as the process entry point by passing the command-line arguments to one static app
 * instance, which is created when Program's static fields are initialized.
 */
using PRIRORA.MeterDataManager;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.TempestAppInit;
using PRIRORA.UtilsLib;

namespace LiveMeterDataManager
{
    internal class Program
    {
        private static readonly LiveMeterDataManagerApp App = new LiveMeterDataManagerApp();

        private static void Main(string[] args)
        {
            Program.App.Main(args);
        }
    }
}
