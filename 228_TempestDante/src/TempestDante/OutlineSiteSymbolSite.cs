/*
 * Exported as a server bootstrap component, this holds back the Dante environment's startup until
 * network interface configuration is complete. The constructor starts that configuration,
 * subscribes to its completion event and then checks at once. Either a configuration that is
 * already complete or the later event therefore reaches StartIfConfigured. That method runs the
 * environment's startup calls once and then, unless interfaces will not be configured, begins
 * browsing with NavigateDomain.
 */
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.UtilsLib.Platform.Composition;
using System;
using System.ComponentModel.Composition;
using PRIRORA.Severity;
using System.Diagnostics;
using PRIRORA.TempestDante;

namespace PRIRORA.TempestDante
{
    [Export(typeof(IServerBootstrapComponent))]
    sealed class OutlineSiteSymbolSite : IServerBootstrapComponent
 {
        private readonly TempestDanteEnvironment environment;
        private bool started;
        private readonly object syncRoot = new object();

        [ImportingConstructor]
        OutlineSiteSymbolSite([Import] TempestDanteEnvironment dependencies)
  {
            TraceConstruction();

            environment = dependencies;

            // On start-up, prepare for Network Interface (IP address(es)) configuration.
            NetworkInterfaceManager.ConfigureNetworkInterfaces();

            // The handler is attached before the immediate check, so a completion that arrives
            // later still reaches StartIfConfigured.
            NetworkInterfaceManager.NetworkInterfaceConfigurationCompleted += OnNetworkInterfaceConfigurationCompleted;

            StartIfConfigured();
        }

        private static readonly SeverityTraceSource tracer = new SeverityTraceSource("TempestDante.Construction.Initialiser", SourceLevels.Information);

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }

        private void StartIfConfigured()
  {
            // The constructor and the completion event can both get here, so the lock keeps them
            // from interleaving the started check and the startup calls.
            lock (syncRoot)
   {
                if (!NetworkInterfaceManager.NetworkInterfaceConfigurationIsComplete)
       {
                    return;
                }

                // When network interface configuration is *not* complete, we're not
                // able to use the network. Let's open only after network interface
                // is configured.
                Start();

                // Start has already run at this point, so only browsing is skipped when interfaces
                // will not be configured.
                if (NetworkInterfaceManager.WillNotConfigureNetworkInterfaces)
                {
                    tracer.TraceInformation($"Network interfaces will not configure, so not starting browsing.");
                    return;
                }
                environment.NavigateDomain();
            }
        }

        /// <summary>
        /// The partition is rebuilt before Stop, and Stop clears started so that a later Start runs
        /// the startup calls again.
        /// </summary>
        private void Restart()
  {
            environment.RebuildPartition();

            Stop();
        }

        private void Start()
  {
            // This guard makes repeated calls, such as one from the constructor and one from the
            // event, run the four startup calls only once.
            if (started)
   {
                return;
            }
            started = true;

            environment.ConnectPane();
            environment.ReduceAction();
            environment.RegisterAssistant();
            environment.BatchBuildComponent();
        }

        private void Stop()
  {
            environment.JoinEditor();
            environment.CloseProject();
            environment.IncreaseDeployment();
            environment.ProcessDrive();
            // The flag is cleared only after all teardown calls return.
            started = false;
        }

        private void OnNetworkInterfaceConfigurationCompleted(object sender, EventArgs e)
  {
            StartIfConfigured();
        }
 }
}
