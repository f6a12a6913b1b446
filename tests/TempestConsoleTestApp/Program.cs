using System;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.TempestAppInit;

namespace PRIRORA.Tests.TempestConsoleTestApp
{
    /// <summary>
    /// A console application built on TempestConsoleApp as the programs build theirs: its telnet
    /// port is the first argument; telnet is switched on by its own main step, which also adds the
    /// command "TestApp.Quit" that shuts it down.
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

            GetConsoleAppMainInitSection().AddLast(CreateInitElement("EnableTelnet", EnableTelnet));
        }

        protected override void ConfigureInitParameters()
        {
            base.ConfigureInitParameters();

            InitParameters.AddParameter("InitTelnetAndSeverity.Prompt", "TestApp");
            InitParameters.AddParameter("InitTelnetAndSeverity.TelnetPort", telnetPort);
            InitParameters.AddParameter("DetectNetworkAdapters.DetectionScope", DetectionScope.LanOnly);
            InitParameters.AddParameter("StartNetworkDatabaseDiscovery.NetworkComponentType", NetworkComponentType.LiveTestHarness);
        }

        private static void EnableTelnet(InitParameters parameters)
        {
            TelnetAndSeverityInit.SetTelnetEnabled(true);
        }
    }

    internal static class Program
    {
        private static void Main(string[] args)
        {
            new TestConsoleApp(int.Parse(args[0])).Main(args);
        }
    }
}
