using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.Tests.DanteDotNet;
using PRIRORA.UtilsLib.Platform.Composition;
using SolteRen.ConMon;
using Client = PRIRORA.DanteDotNet.ConMon.Client;
using ClientConfig = PRIRORA.DanteDotNet.ConMon.ClientConfig;
using ICommand = PRIRORA.DanteDotNet.Diagnostics.ICommand;

namespace PRIRORA.Tests.DanteDotNetDiagnostics
{
    /// <summary>
    /// The Dante diagnostics as a program joins them: the part's bootstrap components composed by
    /// MEF (with the browser provider the program exports), the process's ConMon client registered
    /// with the client provider, and the Dante API running over the stand-in network. Commands are
    /// typed into the interpreter's loop as a console user would.
    /// </summary>
    internal static class DiagnosticsTestBed
    {
        public const string ClientName = "ddn-diagnostics";

        private static readonly Lazy<Client> client = new Lazy<Client>(StartOnce);

        public static Client Client => client.Value;

        public static void Start()
        {
            _ = client.Value;
        }

        public static string Type(params string[] lines)
        {
            Start();
            return InterpTests.RunLines(interp => interp.CmdInterpLoop(), lines);
        }

        private static Client StartOnce()
        {
            DanteTestBed.Start();

            var catalog = new AggregateCatalog(
                new AssemblyCatalog(typeof(ICommand).Assembly),
                new TypeCatalog(typeof(ProgramBrowserProvider)));
            var container = new CompositionContainer(catalog);
            container.ComposeParts(new InitComponentImporter<IServerBootstrapComponent>());

            var config = new ClientConfig(ClientName, VendorMessageHandlerCollection.Instance, null) { RequestLimit = 40 };
            var newClient = new Client(config, DapiEnvironmentAccessor.Instance.DapiEnvironment, DanteAPI.DanteRuntime);
            newClient.AutoConnect();
            DanteTestBed.WaitFor(() => newClient.State == ClientState.Connected, "the ConMon client connected");
            ConMonClientProvider.Instance.RegisterProvider(new ProcessClientProvider(newClient));
            return newClient;
        }

        /// <summary>
        /// The browser as the program hands it to the diagnostics.
        /// </summary>
        [Export(typeof(IProvidesBrowser))]
        private sealed class ProgramBrowserProvider : IProvidesBrowser
        {
            public Browser Browser => DanteAPI.Browser;

            public DateTime BrowserBuildTime => DanteAPI.Browser.BuildTime;
        }

        private sealed class ProcessClientProvider : IProvidesConMonClient
        {
            public ProcessClientProvider(Client client)
            {
                Client = client;
            }

            public event EventHandler ClientAvailable;

            public Client Client { get; }

            public bool ClientIsAvailable => true;
        }
    }
}
