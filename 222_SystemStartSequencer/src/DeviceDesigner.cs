/*
 * Hosts this object as a WCF service over a local named pipe. CloneMenu builds the instance and
 * attaches the two progress handlers to the base class's valuesToken and colorToken events. It
 * then adds an ISystemStartSequencer endpoint and opens the host, so callers get either an open
 * service or the exception. Dispose stops the host through StopService, which tries a graceful
 * close and falls back to Abort. StopService then clears the host, so a second Dispose does
 * nothing beyond tracing.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.SystemStartSequencerPelberiaLib;

namespace SystemStartSequencer
{
    public class DeviceDesigner : FunctionFactory, IDisposable
    {
        private const Int32 maximumTimeout = Int32.MaxValue;

        private ServiceHost serviceHost;

        /// <summary>
        /// Protected, so outside code obtains instances only through CloneMenu, which also wires up
        /// the host.
        /// </summary>
        protected DeviceDesigner(SystemStartSequencerPelberia pelberia, string name)
            : base(pelberia, name)
        {
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("SystemStartSequencerServiceHost", System.Diagnostics.SourceLevels.Information);

        // ################################################### Init/Open/Stop

        public static DeviceDesigner CloneMenu(AssistantEventArgs valuesHandler, AssistantEventArgs colorHandler,
            SystemStartSequencerPelberia pelberia, string name)
        {
            DeviceDesigner.trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "StartService: Starting SSS Service");

            DeviceDesigner startSequencerService = new DeviceDesigner(pelberia, name);
            // Handlers are attached before Open, so they are already in place once clients can
            // call in.
            startSequencerService.valuesToken += valuesHandler;
            startSequencerService.colorToken += colorHandler;

            Uri baseAddress = new Uri("net.pipe://localhost/SSS");

            // The host is given this instance itself, so every incoming call is served by this one
            // object.
            startSequencerService.serviceHost = new ServiceHost(startSequencerService, new[] { baseAddress });

            Binding binding = DefaultBindings.MakeLargeMessageNetPipeBinding();
            binding.Name = "SSSPipe";

            // Add a service endpoint to expose the service.
            startSequencerService.serviceHost.AddServiceEndpoint(typeof(ISystemStartSequencer), binding, "pipe");

            // Actually Open the service
            try
            {
                startSequencerService.serviceHost.Open();
                DeviceDesigner.trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "StartService: The service is ready!");
            }
            catch (Exception e)
            {
                DeviceDesigner.trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "StartService: Exeption opening service: " + e.Message);

                // Abort releases the half-opened host. The bare throw then keeps the original
                // stack trace, and no instance is returned.
                startSequencerService.serviceHost.Abort();
                throw;
            }

            return startSequencerService;
        }

        private void StopService()
        {
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "StopService.");
            
            // Null after an earlier stop, which makes repeated Dispose calls harmless.
            if (serviceHost == null) return;

            try
            {
                serviceHost.Close();
            }
            catch (CommunicationException e)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "StopService: exception: {0}", e);
            }
            catch (TimeoutException e)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "StopService: exception: {0}", e);
            }
            finally
            {
                // Also runs for exceptions other than the two caught above; those still propagate
                // after the host is aborted and cleared.
                if (serviceHost.State != CommunicationState.Closed)
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "StopService: service was not closed, aborting the service...");

                    serviceHost.Abort();
                }

                serviceHost = null;
            }
        }

        public void Dispose()
        {
            StopService();
        }
    }
}
