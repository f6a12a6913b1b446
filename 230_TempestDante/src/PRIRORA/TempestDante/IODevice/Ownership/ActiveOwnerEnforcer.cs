/*
 * Keeps device parameters read-only whenever the configured ownership provider does not report
 * active ownership. A single lazily created instance, once Initialise has run, listens for changes
 * to the hosted device collection and to the shared and active ownership flags. If shared
 * ownership is supported, each change queues a background pass. The pass walks every hosted Dante
 * device driver, its inputs and outputs and the driver itself, and sets the read-only state on all
 * of their parameters.
 */
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Ownership;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace PRIRORA.TempestDante.IODevice.Ownership
{
    public class ActiveOwnerEnforcer
    {

        #region Constructors

        /// <summary>
        /// Private so that Instance, backed by the lazy field, is the only way to obtain an
        /// enforcer.
        /// </summary>
        private ActiveOwnerEnforcer() { }

        #endregion

        #region Instance Methods

        /// <summary>
        /// No enforcement happens until this is called, because the handlers below are the only
        /// route into ScheduleUpdate.
        /// </summary>
        public void Initialise()
        {
            DanteDevicesHost.Instance.HostedDevices.CollectionChanged += OnHostedDevicesChanged;
            ConfiguredOwnershipProvider.Instance.IsOwnershipSharedChanged += OnOwnershipChanged;
            ConfiguredOwnershipProvider.Instance.IsActiveOwnerChanged += OnOwnershipChanged;

            return;
        }

        #endregion

        #region Static Read-only Fields

        private static readonly TraceSource Trace = new PRIRORA.Severity.SeverityTraceSource(
            "TempestDante.IODevice.Ownership.ActiveOwnerEnforcer");

        #endregion

        #region Static Fields

        private static readonly Lazy<ActiveOwnerEnforcer> LazyInstance =
            new Lazy<ActiveOwnerEnforcer>(() => new ActiveOwnerEnforcer());

        #endregion

        #region Instance Properties

        public static ActiveOwnerEnforcer Instance => LazyInstance.Value;

        #endregion

        #region Event Handling

        private void ScheduleUpdate()
        {
            // When shared ownership is unsupported, no event changes read-only states, so
            // parameters keep whatever state they already had.
            if (!ConfiguredOwnershipProvider.Instance.IsSharedOwnershipSupported)
            {
                return;
            }

            // The walk over every device runs on the thread pool rather than on the thread that
            // raised the event, and each event starts its own run.
            Task.Run((System.Action)UpdateParameterReadOnlyStates);

            return;
        }

        private void OnHostedDevicesChanged(object sender, EventArgs e)
        {
            ScheduleUpdate();
        }

        private void OnOwnershipChanged(object sender, EventArgs e)
        {
            ScheduleUpdate();
        }

        private void UpdateParameterReadOnlyStates()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ActiveOwnerEnforcer_UpdateParameterReadOnlyStates");

                // Read once so every parameter in this pass gets the same value even if ownership
                // changes mid-pass. A later change raises an event that schedules another pass.
                bool isActiveOwner = ConfiguredOwnershipProvider.Instance.IsActiveOwner;
                Func<DeviceParameter, bool> allParameters = parameter => true;

                // A parameter becomes read-only exactly when this instance is not the active
                // owner, and writable again when it is.
                Action<DeviceParameter> updateReadOnly = parameter => parameter.UpdateReadOnly(this, !isActiveOwner, false);

                // ToArray takes a snapshot so the collection can change while the pass runs. Cast
                // requires every hosted device to be a DanteDeviceDriver; any other type throws
                // into the catch below.
                foreach (DanteDeviceDriver driver in DanteDevicesHost.Instance.HostedDevices.Cast<DanteDeviceDriver>().ToArray())
                {
                    IEnumerable<IHostsAccessibleDeviceParameters> parameterHosts =
                        driver.DeviceIOCollections.SelectMany(collection => collection.Inputs).OfType<IHostsAccessibleDeviceParameters>();

                    parameterHosts = parameterHosts.Concat(
                        driver.DeviceIOCollections.SelectMany(collection => collection.Outputs).OfType<IHostsAccessibleDeviceParameters>());

                    // The driver itself is added only when it hosts parameters of its own.
                    if (driver is IHostsAccessibleDeviceParameters driverParameterHost)
                    {
                        parameterHosts = parameterHosts.Concat(new[] {driverParameterHost});
                    }

                    parameterHosts.ForEach(host => host.PerformActionOnDeviceParameters(updateReadOnly, allParameters));
                }
            }
            catch (Exception exception)
            {
                // The exception is traced rather than rethrown, since the task started by
                // ScheduleUpdate is never awaited or observed.
                Trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "ActiveOwnerEnforcer_UpdateParameterReadOnlyStates: exception {0}",
                    exception);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        #endregion
    }
}
