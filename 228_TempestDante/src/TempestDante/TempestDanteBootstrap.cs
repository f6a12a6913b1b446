/*
 * Exported through MEF as a server bootstrap component. On construction it restarts the
 * DanteDiscovery and conmon services if they are not running, asks the network interface manager
 * to configure interfaces, and subscribes to that manager's completion event. Both the constructor
 * and the event handler call StartBrowsingIfReady. Under a lock, it returns until configuration is
 * complete, initialises the environment once, and then starts browsing unless the interfaces will
 * not configure.
 */
using System;
using System.ComponentModel.Composition;
using System.Security.Policy;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.Ownership;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform;
using PRIRORA.UtilsLib.Platform.Composition;
using static PRIRORA.UtilsLib.ServiceManager;
using PRIRORA.DanteDotNet.Routing;
namespace PRIRORA.TempestDante
{
    /// <summary>
    /// The Initialiser sets up an environment in which the TempestDanteUI is run.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class TempestDanteBootstrap : IServerBootstrapComponent
	{
        #region Fields
        private readonly TempestDanteEnvironment environment;
        /// <summary>
        /// Set on the first pass through InitialiseEnvironment so its initialise calls run only
        /// once, although StartBrowsingIfReady may run from both the constructor and the completion
        /// event; it is touched only under syncLock.
        /// </summary>
        private bool componentsInitialised;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TempestDante.Construction.Initialiser", System.Diagnostics.SourceLevels.Information);
		/// <summary>
		/// An object required to perform thread synchronisation.
		/// </summary>
		private readonly object syncLock = new object();
        #endregion


        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="TempestDanteBootstrap"/> class.
        /// </summary>
        /// <param name="environment">The environment.</param>
        [ImportingConstructor]
        private TempestDanteBootstrap([Import]TempestDanteEnvironment environment)
        {
            this.TraceConstruction();

            this.environment = environment;
            RestartDanteServices();
            NetworkInterfaceManager.Instance.ConfigureNetworkInterfaces();
            NetworkInterfaceManager.Instance.NetworkInterfaceConfigurationCompleted += this.OnNetworkInterfaceConfigurationCompleted;

            // Checks immediately in case configuration finished before the handler was attached;
            // if it has not, the completion event repeats this check later.
            StartBrowsingIfReady();

        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Traces the server component creation.
        /// </summary>
        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
        #endregion

        #region Methods
        private static void RestartDanteServices()
        {
            // Restart the Dante services if they are not running

            if (ServiceManagement.GetServiceStatus("DanteDiscovery") != ServiceStatus.SERVICE_RUNNING)
            {
                // The restart is asynchronous, so the next call waits for the running status with
                // a timeout argument of 1000.
                ServiceManagement.RestartServiceAsync("DanteDiscovery");

                var discoveryStatus = ServiceManagement.WaitForServiceStatus("DanteDiscovery", ServiceStatus.SERVICE_RUNNING, 1000);
                if (discoveryStatus != ServiceStatus.SERVICE_RUNNING)
                {
                    // A failure is only traced; construction carries on and the interfaces are
                    // still configured.
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unable to start Dante discovery service.");
                }
            }

            // conmon gets the same check, restart and wait, independently of whether the discovery
            // service started.
            if (ServiceManagement.GetServiceStatus("conmon") != ServiceStatus.SERVICE_RUNNING)
            {
                ServiceManagement.RestartServiceAsync("conmon");

                var conmonStatus = ServiceManagement.WaitForServiceStatus("conmon", ServiceStatus.SERVICE_RUNNING, 1000);
                if (conmonStatus != ServiceStatus.SERVICE_RUNNING)
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unable to start Dante ConMon service.");
                }
            }
        }
       

        private void StartBrowsingIfReady()
        {
            lock (this.syncLock)
            {
                // Returning here leaves everything untouched, so a later call from the completion
                // event can still do the full work.
                if (!NetworkInterfaceManager.Instance.NetworkInterfaceConfigurationIsComplete)
                {
                    return;
                }

                // Runs before the check below, so the environment is initialised even when
                // browsing is never started.
                this.InitialiseEnvironment();

                if (NetworkInterfaceManager.Instance.WillNotConfigureNetworkInterfaces)
                {
                    trace.TraceInformation("Network interfaces will not configure, so not starting browsing.");
                    return;
                }

                this.environment.StartBrowsing();
            }
        }

        private void InitialiseEnvironment()
        {
            if (this.componentsInitialised)
            {
                return;
            }
            this.componentsInitialised = true;

            this.environment.InitialiseStub();
            this.environment.InitialiseConMon();
            this.environment.InitialiseBrowsing();
            this.environment.InitialiseDevices();
        }

        /// <summary>
        /// Handler for NetworkInterfaceConfigurationCompleted event.
        /// </summary>
        private void OnNetworkInterfaceConfigurationCompleted(object sender, EventArgs e)
        {
            // This may run on whichever thread raises the event; syncLock serialises it with the
            // constructor's own call.
            this.StartBrowsingIfReady();
        }
        #endregion
    }
}
