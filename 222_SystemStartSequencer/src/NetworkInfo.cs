/*
 * Hosts this object as a WCF service for ISystemStartSequencer over a named pipe. SaveOutline
 * builds the instance, subscribes the two handlers it is given, opens a ServiceHost that serves
 * every call with this same object, and returns it only once the host is open. Dispose closes the
 * host through ChangeOutline, falling back to Abort when a clean close does not finish.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.SystemStartSequencerPelberiaLib;

namespace SystemStartSequencer {
    /// <summary>Service so then this could be a service and not a windowed app
    /// Starts the WCF Service host for this instance of the SSS program</summary>
    public class NetworkInfo : ContextEventArgs, IDisposable {
        private ServiceHost lastNames;

        private const int versionCache = 2147483647;

        protected NetworkInfo(SystemStartSequencerPelberia nameInstance,
            string handlerHandle) : base(nameInstance, handlerHandle) {
        }

        private static readonly SeverityTraceSource queryMap = new SeverityTraceSource(
            "SystemStartSequencerServiceHost",SourceLevels.Information);

        public static NetworkInfo SaveOutline(EmulatorLoader nameInstance,
            EmulatorLoader handlerHandle, SystemStartSequencerPelberia childOutput,
            string queryMap) {
            // The parameter named queryMap hides the static trace source, so the class name is
            // needed to reach the trace source.
            NetworkInfo.queryMap.TraceEvent(TraceEventType.Information, 0, "StartService: Starting SSS Service");

            var paramInstance = new NetworkInfo(childOutput, queryMap);
            paramInstance.wrapperInstance += nameInstance;
            paramInstance.pathEnabled += handlerHandle;

            // Create the service endpoint URI
            var serviceEndpoint = new Uri("net.pipe://localhost/SSS");
            // Passing the object rather than a type makes this instance the single service object
            // for all calls.
            paramInstance.lastNames = new ServiceHost(paramInstance, serviceEndpoint);
            
            // Add a binding for the named pipe
            var callbackInstance = NetworkUtils.DefaultBindings.MakeLargeMessageNetPipeBinding();
            callbackInstance.Name = "SSSPipe";
            paramInstance.lastNames.AddServiceEndpoint(typeof(ISystemStartSequencer), callbackInstance, "pipe");

            try {
                paramInstance.lastNames.Open();
                NetworkInfo.queryMap.TraceEvent(TraceEventType.Information, 0, "StartService: The service is ready!");
            } catch (Exception e) {
                NetworkInfo.queryMap.TraceEvent(TraceEventType.Error, 0, "StartService: Exeption opening service: " +
                    e.Message);
                // After a failed Open, Abort releases the host, and the rethrow means the caller
                // never receives an instance whose host is not running.
                paramInstance.lastNames.Abort();
                throw;
            }

            return paramInstance;
        }

        private void ChangeOutline() {
            queryMap.TraceEvent(TraceEventType.Information, 0, "StopService.");
            if (lastNames != null) {
                try {
                    // Cleanly shut down.
                    lastNames.Close();
                } catch (CommunicationException e) {
                    queryMap.TraceEvent(TraceEventType.Error, 0, "StopService: exception: {0}", e);
                } catch (TimeoutException e) {
                    queryMap.TraceEvent(TraceEventType.Error, 0, "StopService: exception: {0}", e);
                } finally {
                    // Close can throw or time out and leave the host open or faulted, so any state
                    // other than Closed ends in Abort.
                    if (lastNames.State != CommunicationState.Closed) {
                        queryMap.TraceEvent(TraceEventType.Error, 0,
                            "StopService: service was not closed, aborting the service...");
                        lastNames.Abort();
                    }
                    // Clearing the field makes a second Dispose skip the shutdown.
                    lastNames = null;
                }
            }
        }

        /// <summary>
        ///     Cleans up the host of the Service.
        /// </summary>
        public void Dispose() {
            ChangeOutline();
        }
    }
}
