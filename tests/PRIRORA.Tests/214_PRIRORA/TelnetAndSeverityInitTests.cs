using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PRIRORA.TalbeVik.Initialisation;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.TalbeVik
{
    /// <summary>
    /// Sets severity and telnet up once, as a program does at start (console wrapped, telnet on a
    /// free port, off until something enables it), and puts the console back afterwards.
    /// </summary>
    public sealed class TelnetInitSetup : IDisposable
    {
        private readonly TextWriter oldOut = Console.Out;
        private readonly TextReader oldIn = Console.In;
        public readonly int Port;

        public TelnetInitSetup()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            TelnetAndSeverityInit.InitTelnetAndSeverity("TALBEVIK", false, Port);
        }

        public void Dispose()
        {
            TelnetAndSeverityInit.SetTelnetEnabled(false);
            Console.SetOut(oldOut);
            Console.SetIn(oldIn);
            Thread.Sleep(300);
        }
    }

    /// <summary>
    /// The telnet server is static (shared with the Telnet part's tests) and the console is swapped,
    /// so these run in the Console collection, on 127.0.0.1 only.
    /// </summary>
    [Collection("Console")]
    public class TelnetAndSeverityInitTests : IClassFixture<TelnetInitSetup>
    {
        private readonly TelnetInitSetup setup;

        public TelnetAndSeverityInitTests(TelnetInitSetup setup)
        {
            this.setup = setup;
        }

        private TcpClient Connect()
        {
            var until = DateTime.UtcNow.AddSeconds(5);
            for (; ; )
            {
                var client = new TcpClient();
                try
                {
                    client.Connect(IPAddress.Loopback, setup.Port);
                    client.GetStream().ReadTimeout = 5000;
                    return client;
                }
                catch (SocketException)
                {
                    client.Close();
                    if (DateTime.UtcNow > until) throw;
                    Thread.Sleep(50);
                }
            }
        }

        private static string ReadUntil(NetworkStream stream, string text)
        {
            var seen = new StringBuilder();
            var buffer = new byte[256];
            while (!seen.ToString().Contains(text))
            {
                int n = stream.Read(buffer, 0, buffer.Length);
                if (n == 0) break;
                seen.Append(Encoding.ASCII.GetString(buffer, 0, n));
            }
            return seen.ToString();
        }

        [Fact]
        public void EnabledTelnetServerGetsTheConsoleOutput()
        {
            TelnetAndSeverityInit.SetTelnetEnabled(true);
            try
            {
                using (var client = Connect())
                {
                    var stream = client.GetStream();
                    Thread.Sleep(200);
                    Console.WriteLine("hello from the console");

                    Assert.Contains("hello from the console", ReadUntil(stream, "hello from the console"));
                }
            }
            finally
            {
                TelnetAndSeverityInit.SetTelnetEnabled(false);
            }
        }

        [Fact]
        public void DisablingTelnetStopsTheServer()
        {
            TelnetAndSeverityInit.SetTelnetEnabled(true);
            Connect().Close();

            TelnetAndSeverityInit.SetTelnetEnabled(false);
            Thread.Sleep(300);

            Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, setup.Port));
        }
    }
}
