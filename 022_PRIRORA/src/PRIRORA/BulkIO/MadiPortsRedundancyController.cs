/*
 * Links MADI ports to a hardware redundancy controller in both directions, but only once driver
 * registration in the registry has closed. A port's enabled-state change goes out through
 * SetRedundancyEnabled, keyed by the port's GlobalIndex. Hardware status updates come in through
 * HandleReceivedUpdateFromHardware and are routed to the port whose RedundancyStatusIndex matches.
 * Nothing is wired before the closed callback runs, and registration cannot add drivers
 * afterwards, so the set of ports is fixed by then.
 */
using System;
using System.Diagnostics;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Reports hardware redundancy status to the registered <see cref="MadiPortDriver"/>s and passes their redundancy enabled state on to the hardware.
    /// </summary>
    public sealed class MadiPortsRedundancyController
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MadiPortsRedundancyController()
        {
            madiPortDriversRegistry = MadiPortRangeDriversRegistry.Instance;
            // If registration has already closed, the registry invokes HandleRegistrationClosed
            // right here, during construction, instead of storing it for later.
            madiPortDriversRegistry.AddRegistrationClosedHandlerOrCall(HandleRegistrationClosed);
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BulkIO.MadiPortsRedundancyController");
        private readonly MadiPortRangeDriversRegistry madiPortDriversRegistry;
        private readonly HardwareRangeRedundancyController hardwareRangeRedundancyController = new HardwareRangeRedundancyController();

        [NotNull]
        public HardwareRangeRedundancyController HardwareRangeRedundancyController
        {
            get
            {
                return hardwareRangeRedundancyController;
            }
        }

        private void HandleRegistrationClosed([NotNull] object sender, [NotNull] EventArgs e)
        {
            // Unhooking stops the registry from keeping a reference to this controller; it does
            // nothing when the handler was called immediately and so was never added.
            madiPortDriversRegistry.RemoveRegistrationClosedHandler(HandleRegistrationClosed);

            // Subscribing only after registration closes means every incoming status is looked up
            // among the full, final set of registered ports.
            HardwareRangeRedundancyController.ReceivedUpdateFromHardware += HandleReceivedUpdateFromHardware;
            // and finally, subscribe to all ports...
            foreach (var configurable in madiPortDriversRegistry.AllRegisteredMadiPortRangeDrivers.SelectMany(registeredMadiPortRangeDriver => registeredMadiPortRangeDriver.MadiPorts).Cast<IHasConfigurableHardwareRedundancy>())
            {
                // The Cast requires every MADI port of every registered driver to implement
                // IHasConfigurableHardwareRedundancy; a port that does not raises
                // InvalidCastException when reached and ends the loop, leaving the remaining ports
                // without a setter.
                configurable.StoreRedundancyEnabledStateSetter(SetRedundancyEnabled);
            }
        }

        private void SetRedundancyEnabled([NotNull] IHasConfigurableHardwareRedundancy elementWithConfigurableHardwareRedundancy, bool isEnabled)
        {
            PriroraAssert.Assert(elementWithConfigurableHardwareRedundancy != null, "elementWithConfigurableHardwareRedundancy != null");

            // Outgoing requests are keyed by GlobalIndex, whereas incoming statuses are matched on
            // RedundancyStatusIndex in HandleRedundancyStatus, so the two indices must both be set
            // correctly on each port.
            HardwareRangeRedundancyController.SetIsRedundancyEnabledPerPortIndex(elementWithConfigurableHardwareRedundancy.GlobalIndex, isEnabled);
        }

        private void HandleRedundancyStatus(int index, RedundancyStatus redundancyStatus)
        {
            trace.TraceInformation("Got redundancy status={0} for port index {1}", redundancyStatus, index);

            IHasConfigurableHardwareRedundancy probableRedundancyHandler = madiPortDriversRegistry.FindMadiPortByRedundancyStatusIndex(index);
            if (probableRedundancyHandler == null)
            {
                // A status whose index matches no registered port is logged as a warning and
                // dropped rather than thrown.
                trace.TraceEvent(TraceEventType.Warning, 0, "Got redundancy status={0} on invalid index {1}", redundancyStatus, index);
                return;
            }

            probableRedundancyHandler.UpdateRedundancyStatus(redundancyStatus);
        }

        private void HandleReceivedUpdateFromHardware(object sender, RedundancyStatusEventArgs e)
        {
            HandleRedundancyStatus(e.Index, e.RedundancyStatus);
        }
    }
}
