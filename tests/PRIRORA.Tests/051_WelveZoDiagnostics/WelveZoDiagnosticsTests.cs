using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using PRIRORA.CmdInterp;
using PRIRORA.Tests.DanteDotNet;
using PRIRORA.Tests.DanteDotNetDiagnostics;
using PRIRORA.UtilsLib;
using Xunit;
using ICommand = PRIRORA.DanteDotNet.Diagnostics.ICommand;

namespace PRIRORA.Tests.WelveZoDiagnostics
{
    /// <summary>
    /// The PRIRORA vendor commands as the program joins them: composed by MEF from the part and
    /// added under the DANTE level that the Dante diagnostics put into the interpreter, sending
    /// through the diagnostics' ConMon client over the Dante stand-in.
    /// </summary>
    internal static class VendorDiagnosticsBed
    {
        private static readonly Lazy<bool> composed = new Lazy<bool>(() =>
        {
            DiagnosticsTestBed.Start();
            var container = new CompositionContainer(new AssemblyCatalog(Assembly.Load("WelveZo.Diagnostics")));
            CmdLevel dante = Singleton<Interp>.Instance.FindOrAddLevel("DANTE");
            foreach (ICommand command in container.GetExportedValues<ICommand>())
                command.AddToLevel(dante);
            return true;
        });

        public static void Start()
        {
            _ = composed.Value;
        }

        public static string Type(params string[] lines)
        {
            Start();
            return DiagnosticsTestBed.Type(lines);
        }
    }

    /// <summary>
    /// What the ConMon clients hand to the Dante library, as their trace tells it.
    /// </summary>
    internal sealed class SentRequests : TraceListener
    {
        private readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        private readonly TraceSource trace;
        private readonly SourceLevels level;

        public SentRequests()
        {
            VendorDiagnosticsBed.Start();
            trace = global::SolteRen.ConMon.Client.Trace;
            level = trace.Switch.Level;
            trace.Listeners.Add(this);
            trace.Switch.Level = SourceLevels.Verbose;
        }

        public bool Any(string fragment) => lines.Any(line => line.Contains(fragment));

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            lines.Enqueue(args == null ? format : string.Format(format, args));
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            lines.Enqueue(message);
        }

        public override void Write(string message)
        {
        }

        public override void WriteLine(string message)
        {
            lines.Enqueue(message);
        }

        protected override void Dispose(bool disposing)
        {
            trace.Listeners.Remove(this);
            trace.Switch.Level = level;
            base.Dispose(disposing);
        }
    }

    [Collection("Console")]
    public class VendorCommandTests
    {
        [Fact]
        public void ThePriroraLevelIsComposedUnderTheDanteLevel()
        {
            var output = VendorDiagnosticsBed.Type("DANTE.PRIRORA.Help");

            foreach (var command in new[] { "OPerations", "TXCon", "TXMon" })
                Assert.Contains(command, output);
        }

        [Fact]
        public void TheOperationsAreListedByName()
        {
            var output = VendorDiagnosticsBed.Type("DANTE.PRIRORA.OPerations");

            foreach (var operation in new[] { "Echo", "RequestParameter", "SetParameter", "UpdateParameter", "SpiRead" })
                Assert.Contains(operation, output);
            Assert.DoesNotContain("RequestParameterOperation", output);
        }

        [Fact]
        public void ARequestIsSentAsAControlMessageToTheNamedDevice()
        {
            DanteNetwork.AddDevice("Wzg-Target");
            try
            {
                using (var sent = new SentRequests())
                {
                    var output = VendorDiagnosticsBed.Type("DANTE.PRIRORA.TXCon RequestParameter Wzg-Target");

                    Assert.DoesNotContain("No test data", output);
                    DanteTestBed.WaitFor(() => sent.Any("SEND: SendControlMessage") && sent.Any("[dst: Wzg-Target][dscr: Diagnostics.SendControlMessageCommand]"), "the control message sent");
                }
            }
            finally
            {
                DanteNetwork.RemoveDevice("Wzg-Target");
            }
        }

        [Fact]
        public void ARequestIsSentAsAMonitoringMessageToEveryDeviceWhenNoneIsNamed()
        {
            using (var sent = new SentRequests())
            {
                VendorDiagnosticsBed.Type("DANTE.PRIRORA.TXMon Request");

                DanteTestBed.WaitFor(() => sent.Any("SEND: SendMonitoringMessage") && sent.Any("[dscr: Diagnostics.SendMonitoringMessageCommand]"), "the monitoring message sent");
            }
        }
    }

    /// <summary>
    /// The rules and error paths of the vendor commands.
    /// </summary>
    [Collection("Console")]
    public class VendorCommandRuleTests
    {
        [Fact]
        public void AnUnknownOperationIsNamedAndNothingIsSent()
        {
            using (var sent = new SentRequests())
            {
                var output = VendorDiagnosticsBed.Type("DANTE.PRIRORA.TXCon Bogus Wzg-Target");

                Assert.Contains("Unknown operation: Bogus", output);
                Assert.False(sent.Any("Diagnostics.SendControlMessageCommand"));
            }
        }

        [Fact]
        public void OperationsWithoutTestDataAreRefused()
        {
            var output = VendorDiagnosticsBed.Type("DANTE.PRIRORA.TXCon SetParameter Wzg-Target", "DANTE.PRIRORA.TXMon Echo");

            Assert.Contains("No test data defined for SetParameterOperation", output);
            Assert.Contains("No test data defined for EchoOperation", output);
        }

        [Fact]
        public void AControlMessageNeedsADeviceName()
        {
            using (var sent = new SentRequests())
            {
                VendorDiagnosticsBed.Type("DANTE.PRIRORA.TXCon RequestParameter");

                Assert.False(sent.Any("Diagnostics.SendControlMessageCommand"));
            }
        }
    }
}
