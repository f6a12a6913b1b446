using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerPelberiaLib;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.NetworkUtils.Platform;

namespace SystemStartSequencer {
    /// <summary>
    /// This class represents the SSS Servicehost. It creates a new service instance,
    /// opens it to accept new commands and aborts if the service cannot open.
    /// </summary>
    public class StreamFactory : ActivityResolver, IDisposable {
        private const Int32 DEBUG_FLAGS = Int32.MaxValue;

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("SystemStartSequencerServiceHost", System.Diagnostics.SourceLevels.Information);
        private ServiceHost _serviceHost;

        /// <summary>
        /// The constructor is protected, so instances come from RemoveActivator, which also opens
        /// the host.
        /// </summary>
        protected StreamFactory(SystemStartSequencerPelberia logSet, string diskPropStore)
            : base(logSet, diskPropStore) {
        }

        /// <summary>
        /// Starts the SSS Service.
        /// </summary>
        public static StreamFactory RemoveActivator(TeltanexList macroNameTable, TeltanexList containerNameTable, SystemStartSequencerPelberia logSet, string diskPropStore) {
            TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "StartService: Starting SSS Service");
            //Create the Servicehost.
            StreamFactory sssServiceHost = new StreamFactory(logSet, diskPropStore);

            //Update the COntext
            sssServiceHost.ContextTable += macroNameTable;
            // The argument named containerNameTable goes into MacroTable, and macroNameTable goes
            // into ContextTable.
            sssServiceHost.MacroTable += containerNameTable;

            //create the address for the service.
            Uri adress = new Uri("net.pipe://localhost/SSS");

            // Create a ServiceHost for this service instance.
            sssServiceHost._serviceHost = new ServiceHost(sssServiceHost, adress);

            Binding sssBinding = DefaultBindings.MakeLargeMessageNetPipeBinding();
            sssBinding.Name = "SSSPipe";

            //SSS is meant to be run locally, thus we use a pipe.
            sssServiceHost._serviceHost.AddServiceEndpoint(typeof(ISystemStartSequencer),
                                                     sssBinding, "pipe");
            try {
                // Open the ServiceHost to create listeners and start listening for messages.
                sssServiceHost._serviceHost.Open();
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                                       "StartService: The service is ready!");
            }
            catch (Exception ex) {
                TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                       "StartService: Exeption opening service: " + ex.Message);
                // A host that failed to open may be left Faulted, and only Abort releases it. The
                // exception is rethrown, so the caller never receives a half-opened instance to
                // dispose.
                sssServiceHost._serviceHost.Abort();
                throw;
            }

            return sssServiceHost;
        }

        private void StopService() {
            TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                                   "StopService.");
            if (_serviceHost != null) {
                // Cleanly shut down the ServiceHost.
                try {
                    _serviceHost.Close();
                }

                catch (CommunicationException ex) {
                    TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                           "StopService: exception: {0}", ex);
                }
                catch (TimeoutException ex) {
                    TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                           "StopService: exception: {0}", ex);
                }
                finally {
                    // Close can throw a CommunicationException or a TimeoutException and leave the
                    // host Opening, Opened or Faulted. Abort tears the channel down regardless, so
                    // the pipe is released even when the clean close fails.
                    if (_serviceHost.State != CommunicationState.Closed) {
                        TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                               "StopService: service was not closed, aborting the service...");
                        _serviceHost.Abort();
                    }

                    // Clearing the field makes a second Dispose a no-op, because the null check
                    // above skips the whole shutdown.
                    _serviceHost = null;
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose stops the host, and it is safe to call more than once.
        /// </summary>
        public void Dispose() {
            StopService();
        }
        #endregion
    }
}
