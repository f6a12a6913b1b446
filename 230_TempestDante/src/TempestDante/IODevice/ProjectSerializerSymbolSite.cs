/*
 * Removes a device driver's presence from ConMon, metering and receive-channel subscriptions.
 * ChangeMemory wraps the driver and the shared ConMon client host in a short-lived
 * DeviceDisintegration. It runs the three steps in a fixed order and then disposes the object,
 * which drops both references. Each step checks its own precondition and returns early when that
 * precondition does not hold.
 */
using System.Diagnostics;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.Severity;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;
using ConMonChannelType = SolteRen.ConMon.ChannelType;
using ConMonSubscriptionRequest = SolteRen.ConMon.SubscriptionRequest;
using DanteAudioChannelDriver = PRIRORA.TempestDante.IODevice.DanteDeviceDriver;

namespace PRIRORA.TempestDante.IODevice
{
    [System.ComponentModel.Composition.Export]
    [System.ComponentModel.Composition.PartCreationPolicy(
        System.ComponentModel.Composition.CreationPolicy.Shared)]
    sealed class ProjectSerializerSymbolSite
    {
        readonly FunctionAttributeSymbolSite conMonClientHost;
        /// <summary>
        /// Static, so the nested DeviceDisintegration writes to the same trace source.
        /// </summary>
        static readonly TraceSource traceSource =
            new SeverityTraceSource("TempestDante.IODevice.Destruction.DeviceDriverDisintegrator", SourceLevels.Information);

        [System.ComponentModel.Composition.ImportingConstructor]
        private ProjectSerializerSymbolSite(FunctionAttributeSymbolSite conMonClientHost) => this.conMonClientHost = conMonClientHost;

        public void ChangeMemory(DanteAudioChannelDriver deviceDriver)
        {
            // The using block clears the held references even if a step throws.
            using (var disintegration = new DeviceDisintegration(deviceDriver, conMonClientHost))
            {
                disintegration.Disintegrate();
            }
        }

        private sealed class DeviceDisintegration: DisposableObject
        {
            DanteAudioChannelDriver deviceDriver;
            FunctionAttributeSymbolSite conMonClientHost;

            public DeviceDisintegration(
                DanteAudioChannelDriver deviceDriver, FunctionAttributeSymbolSite conMonClientHost)
            {
                this.deviceDriver = deviceDriver;
                this.conMonClientHost = conMonClientHost;
            }

            public void Disintegrate()
            {
                // If an earlier step throws, the later steps do not run.
                this.RemoveConMonDevice();
                this.RemoveMeteringDevice();
                this.UnsubscribeReceiveChannels();
            }

            private void RemoveConMonDevice()
            {
                // Only an explicit false skips this step. A null host yields null, not false, so
                // it goes on and ends in the error trace below.
                if (deviceDriver.ConMonDeviceHost?.DeviceImplementsConMonProtocol == false)
                    return;

                ConMonDevice conMonDevice = deviceDriver.ConMonDeviceHost?.ConMonDevice;
                if (conMonDevice == null)
                {
                    traceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "Device undergoing disintegration implements the ConMon protocol " +
                        "but has no ConMon Device object ({0}).",
                        deviceDriver);
                }
                else if (deviceDriver.ConMonMessagingGateway?.RemoveDevice(conMonDevice) == false)
                {
                    // A null gateway yields null rather than false, so only a removal that reports
                    // failure is warned about.
                    traceSource.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "DisintegrateDevice({0}): Failed to disintegrate device.",
                        deviceDriver);
                }
            }

            private void RemoveMeteringDevice()
            {
                // Metering removal is skipped while the metering server is not started.
                if (!MeteringServer.Instance.IsStarted)
                    return;

                MeteringServer.Instance.RemoveDevice(deviceDriver.DanteDeviceId);
            }

            private void UnsubscribeReceiveChannels()
            {
                // Unsubscribes only when the host's RegisterAssistant flag is set, and the device
                // is matched by its Name.
                if (conMonClientHost.RegisterAssistant)
                {
                    conMonClientHost.ConMonClient.DeviceChannelSubscriber.Unsubscribe(
                        new ConMonSubscriptionRequest(ConMonChannelType.Receive, deviceDriver.Name));
                }
            }

            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    // References are dropped only on explicit disposal; base.Dispose runs in the
                    // finally block, even if clearing fails.
                    if (canDisposeManagedResources)
                    {
                        // Dispose managed resources
                        deviceDriver = null;
                        conMonClientHost = null;
                    }
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
        }
    }
}
