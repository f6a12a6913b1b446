using System;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.ServiceModel;
using System.Diagnostics;
using PRIRORA;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerPelberiaLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.SystemStartSequencerService;

namespace SystemStartSequencer
{
    /// <summary>
    /// This class presents the interface for the SystemStartSequencerService class.  Its primary purpose is to create a new SystemStartSequencerService
    /// instance and start listening for incoming connections, via BuildImage().
    /// </summary>
    public class WindowService : ViewAttribute, IDisposable
    {
        //maximum size of a given association header, it is set to max int so that we never reject a file because it's too large
        private const int handlerHeader = int.MaxValue;

        //used to create and host an instance of the service
        private ServiceHost filterMap;

        /// <summary>
        /// This constructor passes the arguments on to the base class to be stored
        /// </summary>
        /// <param name="currentSession">Reference to a PRIRORA.SystemStartSequencerPelberiaLib.SystemStartSequencerPelberia instance</param>
        /// <param name="rootOptions">File Path to logging root for the system start sequencer service</param>
        protected WindowService(SystemStartSequencerPelberia currentSession, string rootOptions)
            : base(currentSession,rootOptions)
        {

        }

        /// <summary>
        /// Shared by every instance and by the static BuildImage; events at Information level and
        /// above are emitted.
        /// </summary>
        private static readonly SeverityTraceSource uri = new SeverityTraceSource("SystemStartSequencerServiceHost", SourceLevels.Information);

        /// <summary>
        /// This static method will call the actual constructor for us since the constructor will be inaccessible
        /// It also starts listening for named pipe incoming connections and will host our WCF service
        /// So that send and receive can be handled from client
        /// </summary>
        /// <param name="currentSession">Converter added to the service instance</param>
        /// <param name="rootOptions">Converter added to the service instance</param>
        /// <param name="userDataHeader">reference to a PRIRORA.SystemStartSequencerPelberiaLib.SystemStartSequencerPelberia instance</param>
        /// <param name="uri">File Path to logging  root for the system start sequencer service</param>
        /// <returns>a new instance of WindowService</returns>
        public static WindowService BuildImage(XmlFileConverter currentSession, XmlFileConverter rootOptions, SystemStartSequencerPelberia userDataHeader, string uri)
        {
            // The qualified name is needed because the parameter uri hides this static field
            // inside BuildImage.
            WindowService.uri.TraceEvent(TraceEventType.Information, 0, "StartService: Starting SSS Service");
            // instantiate the service object
            WindowService service = new WindowService(userDataHeader,uri);
            // Handlers are attached after construction but before the host opens, so no client
            // call can reach the instance before they are in place.
            service.parentCategory += currentSession;
            service.namesEnabled += rootOptions;

            // create a place to put our SSSS instance to host
            Uri baseAddress = new Uri(string.Concat("net.pipe://localhost/SSS"));

            // host the actual service
            service.filterMap = new ServiceHost(service, baseAddress);

            // add the ISystemStartSequencer endpoint
            System.ServiceModel.Channels.Binding pipe = DefaultBindings.MakeLargeMessageNetPipeBinding();
            // The binding name identifies this endpoint's binding in configuration and in trace
            // output.
            pipe.Name = "SSSPipe";
            service.filterMap.AddServiceEndpoint(typeof(ISystemStartSequencer), pipe, string.Concat("pipe"));

            //attempt to open the port for incoming connections
            try
            {
                service.filterMap.Open();
                WindowService.uri.TraceEvent(TraceEventType.Information, 0, "StartService: The service is ready!");
            }
            catch (Exception e)
            {
                //logs the error and proceeds to close the port
                WindowService.uri.TraceEvent(TraceEventType.Error, 0, "StartService: Exeption opening service: " + e.Message);
                // Abort rather than Close because a host that failed to open may be faulted, where
                // Close would throw again; the exception is rethrown so the caller never receives
                // a half-started service.
                service.filterMap.Abort();
                throw;
            }
            //returns the instance of WindowsService
            return service;
        }

        /// <summary>
        /// This method will close the service host
        /// Used for when the service is shut down
        /// </summary>
        private void UnregisterStore()
        {
            uri.TraceEvent(TraceEventType.Information, 0, "StopService.");

            // close the service host
            if (filterMap != null)
            {
                // stop host listening
                try
                {
                    // we need to abort on all exceptions, not just timeouts, because the serverhost might be in a faulted state that would put it into needing an abort
                    filterMap.Close();
                }
                catch (CommunicationException e)
                {
                    // Logged only; the finally block decides whether the host still needs
                    // aborting.
                    uri.TraceEvent(TraceEventType.Error, 0, "StopService: exception: {0}", e);
                }
                catch (TimeoutException e)
                {
                    uri.TraceEvent(TraceEventType.Error, 0, "StopService: exception: {0}", e);
                }
                finally
                {
                    // Runs whether Close succeeded, threw one of the two caught types, or threw
                    // something else, so a host left Opened, Faulted or Closing is always aborted
                    // before the reference is dropped.
                    if (filterMap.State != CommunicationState.Closed)
                    {
                        uri.TraceEvent(TraceEventType.Error, 0, "StopService: service was not closed, aborting the service...");
                        filterMap.Abort();
                    }
                    // Cleared even after Abort so a second Dispose skips the whole block instead
                    // of closing or aborting the same host twice.
                    filterMap = null;
                }
            }
        }

        /// <summary>
        /// This method is used when the service needs to be shut down,
        /// It does the same as UnregisterStore()
        /// </summary>
        public void Dispose()
        {
            // Safe to call more than once, since UnregisterStore does nothing once the host
            // reference is null.
            UnregisterStore();
        }
    }
}
