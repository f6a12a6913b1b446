using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.TempestAppInit;

namespace PRIRORA.Tests.TempestConsoleTestApp
{
    /// <summary>
    /// A console application built on TempestConsoleApp (227) as the programs build theirs. Telnet
    /// is switched on by its own main step (a program's is switched on by its EnableTelnet.cfg).
    /// </summary>
    internal class TestConsoleApp : TempestConsoleApp
    {
        private readonly int telnetPort;

        internal TestConsoleApp(int telnetPort)
        {
            this.telnetPort = telnetPort;
        }

        protected override void ConfigureInitOrder()
        {
            base.ConfigureInitOrder();

            GetConsoleAppMainInitSection().AddLast(CreateInitElement("EnableTelnet", Program.EnableTelnet));
        }

        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            Program.AddParameters(InitParameters, telnetPort);
        }
    }

    /// <summary>
    /// Argument: the telnet port.
    /// </summary>
    internal static class Program
    {
        internal static void AddParameters(InitParameters parameters, int telnetPort)
        {
            parameters.AddParameter("InitTelnetAndSeverity.Prompt", "TestApp");
            parameters.AddParameter("InitTelnetAndSeverity.TelnetPort", telnetPort);
            parameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.LanOnly);
            parameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.LiveTestHarness);
        }

        internal static void EnableTelnet(InitParameters parameters)
        {
            TelnetAndSeverityInit.SetTelnetEnabled(true);
        }

        private static void Main(string[] args)
        {
            new TestConsoleApp(int.Parse(args[0])).Main(args);
        }
    }
}
