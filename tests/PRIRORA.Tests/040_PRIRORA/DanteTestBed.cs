using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using SolteRen.ConMon;
using Xunit;

namespace PRIRORA.Tests.DanteDotNet
{
    /// <summary>
    /// The process's Dante API as a program starts it: the adapters named by a specification and
    /// watched by the all-IP-enabled monitor, the runtime thread running and the routing devices
    /// following the browser, which browses while a test asks it to.
    /// </summary>
    internal static class DanteTestBed
    {
        public const string PrimaryAdapter = "ddn-primary";

        private static readonly object sync = new object();
        private static bool started;

        private sealed class SpecifiedAdapters : IProvidesNetworkAdapterConfiguration
        {
            public event EventHandler SpecificationBecameReady;

            public bool SpecificationIsReady => true;

            public System.Collections.Generic.IEnumerable<ConfigurationMode> GetConfigurationModes()
            {
                return new[] { ConfigurationMode.ToSpecification };
            }

            public PerNetworkResources<string> GetSpecifiedNetworkAdapterNames()
            {
                return PerNetworkResources<string>.BuildFrom(new[] { PrimaryAdapter });
            }
        }

        public static void Start()
        {
            lock (sync)
            {
                if (started)
                    return;
                NetworkInterfaceManager.NetworkAdapterConfigurationProvider = new SpecifiedAdapters();
                NetworkInterfaceManager.NetworkAdapterMonitor = new AllIpEnabledNetworkAdapterMonitor();
                DanteAPI.DanteRuntime.Start();
                DanteAPI.Devices.Initialise();
                started = true;
            }
        }

        /// <summary>
        /// Browses the network until disposed; browsing stops again so that no other browser of
        /// the process meets the devices first.
        /// </summary>
        public static IDisposable Browse()
        {
            Start();
            Assert.True(DanteAPI.Browser.Start(new int[0]));
            return new Browsing();
        }

        private sealed class Browsing : IDisposable
        {
            public void Dispose()
            {
                Assert.True(DanteAPI.Browser.Stop());
            }
        }

        public static void WaitFor(Func<bool> condition, string what, int timeoutMs = 15000)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                if (stopwatch.ElapsedMilliseconds > timeoutMs)
                    throw new TimeoutException("Waited in vain for " + what);
                Thread.Sleep(20);
            }
        }
    }
}
