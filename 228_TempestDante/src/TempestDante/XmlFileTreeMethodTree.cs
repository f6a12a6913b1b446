/*
 * Starts the Dante environment during server bootstrap, gated on network interface selection. The
 * constructor configures interfaces, subscribes to interface changes and makes a first start
 * attempt, and each later interface change repeats that attempt. Under a lock, an attempt does
 * nothing while the NIC specification is pending. Otherwise it starts the environment if it is not
 * already started, then replaces the domain unless the NICs will not configure.
 */
namespace PRIRORA.TempestDante
{
    using System;
    using System.Diagnostics;
    using System.ComponentModel.Composition;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante;
    using PRIRORA.UtilsLib.Platform.Composition;
    using PRIRORA.DanteDotNet;

    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class XmlFileTreeMethodTree : IServerBootstrapComponent
    {
        private readonly TempestDanteEnvironment environment;
        private bool isEnvironmentStarted;
        /// <summary>
        /// Guards start attempts, which come both from the constructor and from the
        /// interface-change event.
        /// </summary>
        private readonly object syncRoot = new object();

        [ImportingConstructor]
        private XmlFileTreeMethodTree([Import] TempestDanteEnvironment danteEnvironment)
        {
            TraceConstruction();
            environment = danteEnvironment;
            PRIRORA.TempestDante.NetworkConfig.NicsSelectionInitialiser.Instance.ConfigureNetworkInterfaces();
            // Subscribing before the first attempt means a specification that arrives later still
            // triggers a start.
            DanteAPI.ConfiguredInterfacesChanged += this.OnConfiguredInterfacesChanged;
            this.TryStartEnvironment();
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("TempestDante.Construction.Initialiser", SourceLevels.Information);

        /// <inheritdoc />
        public void TraceConstruction()
        {
            ((IServerBootstrapComponent)this).TraceConstructionExtension();
        }

        private void TryStartEnvironment()
        {
            lock (syncRoot)
            {
                if (PRIRORA.TempestDante.NetworkConfig.NicsSelectionInitialiser.Instance.IsStillWaitingForSpecification())
                {
                    trace.TraceInformation("Still waiting for NIC specification, so cannot start Dante environment.");
                    return;
                }

                this.StartEnvironment();

                if (PRIRORA.TempestDante.NetworkConfig.NicsSelectionInitialiser.Instance.WillNotConfigure())
                {
                    trace.TraceInformation("NICs will not configure, so not starting browsing.");
                    return;
                }

                environment.ReplaceDomain();
            }
        }

        private void RestartEnvironment()
        {
            environment.ReduceForm();
            StopEnvironment();
        }

        private void StartEnvironment()
        {
            // The flag makes repeated attempts, such as one per interface change, run the start
            // steps only once until StopEnvironment clears it; the domain replacement after it
            // still runs on every successful attempt.
            if (isEnvironmentStarted) return;
            isEnvironmentStarted = true;

            environment.DisableDirectory();
            environment.CleanClient();
            environment.OrderMenu();
            environment.AddEditor();
        }

        private void StopEnvironment()
        {
            environment.PrintOutline();
            environment.ReduceAddin();
            environment.CloneOutline();
            environment.AllocateStore();

            // Cleared last, so the next start attempt runs every start step again.
            isEnvironmentStarted = false;
        }

        private void OnConfiguredInterfacesChanged(object sender, EventArgs e)
        {
            TryStartEnvironment();
        }
    }
}
