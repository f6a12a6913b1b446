using System;
using PRIRORA.DanteDotNet.ConMon;
using SolteRen;
using PRIRORA.Severity;
using SourceLevels = System.Diagnostics.SourceLevels;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
    /// <summary>
    ///     Provides access to an <see cref="Client" />.
    /// </summary>
    public class DiagnosticClientProvider
    {
        private readonly IProvidesConMonClient clientProvider;
        private readonly Client client;

        /// <summary>
        ///     Initialises a new instance of the <see cref="DiagnosticClientProvider" /> class.
        /// </summary>
        private DiagnosticClientProvider()
        {
            // A shared provider takes precedence; the local client is created only when no shared
            // instance exists.
            clientProvider = ConMonClientProvider.Instance;

            if (clientProvider != null)
                clientProvider.ClientAvailable += HandleClientAvailable;
            else
            {
                // Fallback: this object builds its own client and connects it, and this path never
                // raises ClientAvailable.
                var traceSource = new SeverityTraceSource("DanteDotNet.Diagnostics.ConMonClient", SourceLevels.Information);

                // The config is disposed as soon as the client has been built, so Client must not
                // need it after construction.
                using (var config = new ClientConfig("TestClient", VendorMessageHandlerCollection.Instance, null))
                {
                    config.SetMeteringChannelEnabled(true);
                    config.SetSerialChannelEnabled(true);
                    config.SetVendorBroadcastChannelEnabled(true);
                    client = new Client(config, DapiEnvironmentAccessor.Instance.DapiEnvironment, DanteAPI.DanteRuntime)
                    {
                        VendorMessageHandlers = VendorMessageHandlerCollection.Instance
                    };

                    client.AutoConnect();
                }
            }
        }

        /// <summary>
        ///     Lazily created singleton instance of the <see cref="DiagnosticClientProvider" /> class.
        /// </summary>
        private static readonly Lazy<DiagnosticClientProvider> LazyInstance =
            new Lazy<DiagnosticClientProvider>(() => new DiagnosticClientProvider());

        /// <summary>
        /// Gets the instance <see cref="DiagnosticClientProvider"/>.
        /// </summary>
        [System.ComponentModel.Composition.Export]
        public static DiagnosticClientProvider Instance => LazyInstance.Value;

        /// <summary>
        /// Gets an instance of ConMon's client.
        /// </summary>
        public Client Client => clientProvider == null ? client : clientProvider.Client;

        /// <summary>
        ///     Event occurs when a <see cref="Client" /> is available.
        /// </summary>
        public event EventHandler ClientAvailable;

        /// <summary>
        ///     Raises the <see cref="ClientAvailable" /> event.
        /// </summary>
        private void OnClientAvailable()
        {
            ClientAvailable?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handles the <see cref="IProvidesConMonClient.ClientAvailable"/> event.
        /// </summary>
        private void HandleClientAvailable(object sender, EventArgs e)
        {
            OnClientAvailable();
        }
    }
}
