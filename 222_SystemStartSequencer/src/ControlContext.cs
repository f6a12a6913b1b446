/*
 * Builds a ControlContext from the given pelberia and name, hands it the two configuration
 * objects, then hosts that same instance as the service object of a WCF ServiceHost on a
 * named-pipe endpoint. If opening the host throws a communication or timeout error, the host is
 * aborted and the exception rethrown, so the caller never receives a context with a half-open
 * host. Dispose runs StopService, which closes the host, aborts it if it did not reach Closed, and
 * clears the reference so later calls do nothing.
 */
using System;
using System.ServiceModel;
using PRIRORA.Severity;
using System.Diagnostics;

namespace SystemStartSequencer
{
    /// <summary>
    /// Service host for the system start sequencer.
    /// </summary>
    public class ControlContext : FormScope, IDisposable
    {
        private const int MaxMessageSize = 2147483647;

        public static ControlContext IncreaseForm(
            ContextAttribute eventConfiguration,
            ContextAttribute updateConfiguration,
            PRIRORA.SystemStartSequencerPelberiaLib.SystemStartSequencerPelberia pelberia,
            string name)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "StartService: " + "Starting SSS Service");

            // The constructor is protected, so callers outside derived types must go through this
            // method, which also opens the host.
            var controlContext = new ControlContext(pelberia, name);

            // Give control of the event configuration over to the ControlContext.
            controlContext.firstTimer += eventConfiguration;

            // Give control of the update configuration over to the ControlContext.
            controlContext.firstManager += updateConfiguration;

            var baseAddress = new Uri("net.pipe://localhost/SSS");

            // Create the ServiceHost.
            controlContext.serviceHost = new ServiceHost(controlContext, baseAddress);

            var pipeBinding = PRIRORA.NetworkUtils.Platform.DefaultBindings.MakeLargeMessageNetPipeBinding();

            pipeBinding.Name = "SSSPipe";


            controlContext.serviceHost.AddServiceEndpoint(typeof(PRIRORA.SystemStartSequencerService.ISystemStartSequencer), pipeBinding, "pipe");

            // Open the ServiceHost to create listeners and start listening for messages.
            try
            {
                controlContext.serviceHost.Open();
                traceSource.TraceEvent(TraceEventType.Information, 0, "StartService: " + "The service is ready!");
            }

            catch (CommunicationException ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "StartService: " + "Exeption opening service: " + ex.Message);
                // Abort tears the host down at once without a graceful close, releasing whatever
                // listeners were partly created before the failure.
                controlContext.serviceHost.Abort();
                throw;
            }

            catch (TimeoutException ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "StartService: " + "Exeption opening service: " + ex.Message);
                controlContext.serviceHost.Abort();
                throw;
            }

            return controlContext;
        }

        void StopService()
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "StopService.");

            if (serviceHost != null)
            {
                try
                {
                    serviceHost.Close();
                }
                catch (CommunicationException ex)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "StopService: " + "exception: {0}", ex);
                }

                catch (TimeoutException ex)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "StopService: " + "exception: {0}", ex);
                }
                finally
                {
                    // Runs whether Close succeeded or threw, so a host left Faulted or Closing by
                    // a failed close is still forced down.
                    if (serviceHost.State != CommunicationState.Closed)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "StopService: " + "service was not closed, aborting the service...");
                        serviceHost.Abort();
                    }

                    // Clearing the field makes repeated StopService or Dispose calls skip the
                    // shutdown entirely.
                    serviceHost = null;
                }
            }
        }

        protected ControlContext(PRIRORA.SystemStartSequencerPelberiaLib.SystemStartSequencerPelberia pelberia, string name)
            : base(pelberia, name)
        {
        }

        ServiceHost serviceHost;

        /// <summary>
        /// Static, so every ControlContext writes to this one trace source at Information level and
        /// above.
        /// </summary>
        static readonly SeverityTraceSource traceSource =
            new PRIRORA.Severity.SeverityTraceSource("SystemStartSequencerServiceHost", SourceLevels.Information);


        public void Dispose()
        {
            this.StopService();
        }
    }
}
