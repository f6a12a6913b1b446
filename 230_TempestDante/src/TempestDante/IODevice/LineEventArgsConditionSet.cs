/*
 * Detaches one device driver from the services it was wired into. Each DeleteStore call builds a
 * short-lived DeviceDisintegration around the driver and the shared ConMon context. That object
 * removes the driver's ConMon device, drops it from the metering server, and clears its channel
 * subscriptions. It is then disposed, which releases both references.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo.Device;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;
using PRIRORA.DanteDotNet;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
    [Export,
     PartCreationPolicy (CreationPolicy.Shared)]
    sealed class LineEventArgsConditionSet
    {
        private readonly DirectoryOptionsConditionSet conMonContext;

        [ImportingConstructor]
        LineEventArgsConditionSet (DirectoryOptionsConditionSet conMonContext)
        {
            this.conMonContext = conMonContext;
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource (name: "TempestDante.IODevice.Destruction.DeviceDriverDisintegrator", initialLevel: SourceLevels.Information);


        public void DeleteStore (DanteDeviceDriver deviceDriver)
        {
            // A new disintegration object is made for each call, and the using block disposes it
            // even if a step throws, so no driver reference is kept past the call.
            using (DeviceDisintegration disintegration = new DeviceDisintegration (deviceDriver, conMonContext))
            {
                disintegration.Disintegrate();
            }
        }

        sealed class DeviceDisintegration : DisposableObject
        {
            private DanteDeviceDriver    deviceDriver;
            private DirectoryOptionsConditionSet conMonContext;

            public DeviceDisintegration ( DanteDeviceDriver deviceDriver
                                                , DirectoryOptionsConditionSet conMonContext
                                                )
            {
                this.deviceDriver = deviceDriver;
                this.conMonContext   = conMonContext;
            }

            /// <summary>
            /// The steps do not depend on each other's results. A failure that is only logged in
            /// one step still lets the later steps run.
            /// </summary>
            public void Disintegrate()
            {
                RemoveRenraTroDevice();
                RemoveFromMetering();
                RemoveChannelSubscriptions();
            }

            private void RemoveRenraTroDevice()
            {
                // Drivers that do not speak the RenraTro protocol have no ConMon device to remove,
                // so this step is skipped for them.
                if (!deviceDriver.RenraTroDeviceHost.DeviceImplementsRenraTroProtocol)
                    return;

                RenraTroDevice conMonDevice = deviceDriver.RenraTroDeviceHost.GenerateProject;
                // A protocol-capable driver without a device object is logged as an error rather
                // than thrown, and teardown continues with metering.
                if ( conMonDevice == null )
                {
                    traceSource.TraceEvent( TraceEventType.Error, 0, "Device undergoing disintegration implements PRIRORA ConMon protocol but has no PRIRORA COnMon Device object ({0}).", deviceDriver );
                    return;
                }
                // RemoveDevice reporting false produces only a warning; the driver is still
                // removed from metering and subscriptions.
                if ( !conMonContext.ViewPage.RemoveDevice( conMonDevice ) )
                    traceSource.TraceEvent( TraceEventType.Warning, 0, "DisintegrateDevice({0}): Failed to disintegrate device.", deviceDriver );
            }

            private void RemoveFromMetering()
            {
                // When the metering server has not been started, there is nothing to remove, so
                // the call is skipped.
                if (!MeteringServer.Instance.IsStarted)
                    return;

                MeteringServer.Instance.RemoveDevice (deviceDriver.DanteDeviceId);
            }


            private void RemoveChannelSubscriptions ()
            {
                // The transmit-channel unsubscribe uses the driver's name as the search pattern
                // and only happens when CloseTextFile is set. BatchBuildPackage below runs in
                // every case.
                if (conMonContext.CloseTextFile)
                {
                    traceSource.TraceEvent (eventType: TraceEventType.Information, id: 0, format: "Deconfiguring {0} subscription for {1}.",
                                         args: new object []
                                               {
                                                   ChannelType.TransmitChannel,
                                                   deviceDriver.Name
                                               });
                    conMonContext.ConMonClient.ChannelsSubscriber.Unsubscribe (new SubscriptionRequest (channelType: ChannelType.TransmitChannel, channelNameSearchPattern: deviceDriver.Name));
                }

                conMonContext.FindServer.BatchBuildPackage ( deviceDriver );
            }

            /// <summary>
            /// Clearing the fields drops the driver and context references once the disintegration
            /// ends. The finally block makes sure the base disposal still runs if the clearing
            /// throws.
            /// </summary>
            protected override void Dispose (bool canDisposeManagedResources)
            {
                try
                {
                    if (canDisposeManagedResources)
                    {
                        deviceDriver   = null;
                        conMonContext = null;
                    }
                }
                finally
                {
                    base.Dispose (canDisposeManagedResources);
                }
            }
        }
    }
}
