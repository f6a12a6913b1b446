/*
 * Brings up the Dante environment once the NIC selection is settled, both at construction and each
 * time the configured interfaces change. Construction first applies default network settings,
 * subscribes to the interface-change event, then runs the same update that the event runs. Each
 * update, under a lock, does nothing while the NIC specification is still awaited. Otherwise it
 * starts the environment at most once per started state and, unless the NICs will not be
 * configure, rebuilds the assembly.
 */
namespace PRIRORA.TempestDante
{
    using PRIRORA.DanteDotNet;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.NetworkConfig;
    using PRIRORA.UtilsLib.Platform.Composition;
    using System.ComponentModel.Composition;
    using System.Diagnostics;

    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class DiskTableDirectoryManager : IServerBootstrapComponent
    {
        private readonly TempestDanteEnvironment environment;
        /// <summary>
        /// True between StartEnvironment and StopEnvironment, so repeated updates skip the start
        /// sequence.
        /// </summary>
        private bool environmentStarted;

        // Locking object
        private readonly object lockObject = new object();

        // ReSharper disable once UnusedMember.Local
        [ImportingConstructor]
        private DiskTableDirectoryManager([Import] TempestDanteEnvironment environment)
        {
            TraceConstruction();
            this.environment = environment;

            // First action is always to default network settings
            NicsSelectionInitialiser.Instance.ConfigureNetworkInterfaces();

            // Take action every time network status changes
            DanteAPI.ConfiguredInterfacesChanged += OnConfiguredInterfacesChanged;
            // Evaluates the current state immediately rather than waiting for the first
            // interface-change event.
            UpdateEnvironment();
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource($"{nameof(TempestDante)}.Construction.Initialiser", SourceLevels.Information);

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }

        private void UpdateEnvironment()
        {
            // The lock keeps the construction-time update and event-driven updates from
            // interleaving, so the start sequence and the environmentStarted flag change together.
            lock (lockObject)
            {
                if (NicsSelectionInitialiser.Instance.IsStillWaitingForSpecification())
                {
                    traceSource.TraceInformation($"Still waiting for NIC specification, so cannot start Dante environment.");
                    return;
                }

                StartEnvironment();

                if (NicsSelectionInitialiser.Instance.WillNotConfigure())
                {
                    traceSource.TraceInformation($"NICs will not configure, so not starting browsing.");
                    return;
                }

                // Reached on every update once the specification is in and the NICs will
                // configure, so the assembly is rebuilt on each interface change, not only the
                // first.
                environment.RebuildAssembly();
            }
        }

        private void ShutdownEnvironment()
        {
            environment.QuoteGroup();
            StopEnvironment();
        }

        private void StartEnvironment()
        {
            // Makes StartEnvironment idempotent; the flag is set before the four start calls run.
            if (environmentStarted)
            {
                return;
            }

            environmentStarted = true;
            environment.PublishPartition();
            environment.UncheckQueue();
            environment.CleanNetwork();
            environment.SortDevice();
        }

        private void StopEnvironment()
        {
            environment.CleanForm();
            environment.UpdateStore();
            environment.SearchProject();
            environment.RemoveTeltanex();
            // Clearing the flag last lets a later update run the full start sequence again.
            environmentStarted = false;
        }

        private void OnConfiguredInterfacesChanged(object sender, System.EventArgs e)
        {
            UpdateEnvironment();
        }
    }
}
