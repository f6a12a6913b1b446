/*
 * Hosts a single TextFileService object as a WCF service on a named pipe, made findable through
 * UDP WS-Discovery. CheckComponent builds and opens the host and returns the instance.
 * IncreaseNode, or Dispose, closes the host. The service's two exit requests each return at once
 * and do their work on a thread-pool task. That work is bracketed by ProjectResolver.ExitProject
 * and ChangeFile, runs the base ReferenceManager handling, and then raises the url event with a
 * shutdown flag.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Threading.Tasks;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SystemStartSequencer
{
    public class TextFileService : ReferenceManager, IDisposable
    {
        /// <summary>
        /// Shared by every instance; logs at Information level and above under the host's source
        /// name.
        /// </summary>
        private static readonly SeverityTraceSource filterMap = new SeverityTraceSource("SystemStartSequencerServiceHost", SourceLevels.Information);
        /// <summary>
        /// Null until CheckComponent creates the host, and set back to null by IncreaseNode, so a
        /// second stop only writes the trace line.
        /// </summary>
        private ServiceHost sessionHandle = null;

        /// <summary>
        /// Raised after the base exit handling, with shutdownAfterExit false from RequestExit and
        /// true from RequestExitAndShutdown, plus the remote flag.
        /// </summary>
        public event AssistantService url;

        /// <summary>
        /// Used as MaxBufferSize; it equals MaxReceivedMessageSize, which WCF requires for buffered
        /// transfer.
        /// </summary>
        private const int nameCache = int.MaxValue;

        /// <summary>
        /// Protected, so outside code obtains instances only through CheckComponent.
        /// </summary>
        protected TextFileService(){ }

        /// <summary>
        /// If Open fails, the host is aborted and the exception rethrown, so the caller receives no
        /// instance.
        /// </summary>
        public static TextFileService CheckComponent(PathEventArgs colorEnabled)
        {
            filterMap.TraceEvent(TraceEventType.Information, 0, "StartService.");
            TextFileService textFileService = new TextFileService();
            textFileService.nextValues += colorEnabled;
            Uri baseAddress = new Uri("net.pipe://localhost/SSS");
            EndpointDiscoveryBehavior endpointDiscoveryBehavior = new EndpointDiscoveryBehavior();
            endpointDiscoveryBehavior.Scopes.Add(new Uri("net.pipe://" + Dns.GetHostName()));
            // Passing an object rather than a type makes the host serve this one instance for
            // every call.
            textFileService.sessionHandle = new ServiceHost(textFileService, new Uri[] { baseAddress });
            NetNamedPipeBinding binding = BatchBuildResource();
            var endpoint = textFileService.sessionHandle.AddServiceEndpoint(typeof(PRIRORA.SystemStartSequencerService.ISystemStartSequencer), binding, "pipe");
            // Adds the machine-name scope to this endpoint's discovery metadata, so probing
            // clients can filter by host.
            endpoint.Behaviors.Add(endpointDiscoveryBehavior);
            // The UDP discovery endpoint together with ServiceDiscoveryBehavior makes the host
            // answer discovery probes.
            var udpDiscoveryEndpoint = new UdpDiscoveryEndpoint();
            textFileService.sessionHandle.AddServiceEndpoint(udpDiscoveryEndpoint);
            var sdb = new ServiceDiscoveryBehavior();
            textFileService.sessionHandle.Description.Behaviors.Add(sdb);

            try
            {
                textFileService.sessionHandle.Open();
                filterMap.TraceEvent(TraceEventType.Information, 0, "The service is ready!");                
            }
            catch (Exception e)
            {
                filterMap.TraceEvent(TraceEventType.Error, 0, "Server Exeption: " + e.Message);
                textFileService.sessionHandle.Abort();
                // A bare throw keeps the original stack trace.
                throw;
            }
            return textFileService;
        }

        /// <summary>
        /// Communication and timeout failures during Close are only logged; any other exception
        /// propagates. Either way, the finally block aborts a host that did not reach Closed and
        /// clears the field.
        /// </summary>
        public void IncreaseNode()
        {
            filterMap.TraceEvent(TraceEventType.Information, 0, "StopService.");

            if (sessionHandle != null)
            {
                try
                {
                    this.sessionHandle.Close();                    
                }
                catch(CommunicationException ce) {
                    filterMap.TraceEvent(TraceEventType.Warning, 0, "StopService: exception: {0}", ce);
                }
                catch (TimeoutException te)
                {
                    filterMap.TraceEvent(TraceEventType.Warning, 0, "StopService: exception: {0}", te);
                }
                finally
                {
                    if (sessionHandle.State != CommunicationState.Closed)
                    {
                        filterMap.TraceEvent(TraceEventType.Error, 0, "StopService: service was not closed, aborting the service...");
                        this.sessionHandle.Abort();                                       
                    }
                    this.sessionHandle = null;
                }
            }
        }

        /// <summary>
        /// shutdownAfterExit tells subscribers whether a shutdown should follow the exit.
        /// </summary>
        public delegate void AssistantService(bool shutdownAfterExit, bool isRemoteShutdown);

        /// <summary>
        /// Exceptions inside the task are logged as warnings and never reach the remote caller;
        /// ChangeFile runs in finally even after a failure.
        /// </summary>
        public override void RequestExit(bool isRemote)
        {
            filterMap.TraceEvent(TraceEventType.Verbose, 0, "RequestExit: isRemote {0}", isRemote);
            Task.Factory.StartNew(() =>
                {
                    try
                    {
                        ProjectResolver.ExitProject("RequestExit");

                        this.BuildConfig(isRemote);

                        // Copying the event to a local keeps a concurrent unsubscribe between the
                        // null check and the call from causing a NullReferenceException.
                        var tmp = url;
                        if (tmp != null)
                        {
                            tmp(false, isRemote);
                        }
                    }
                    catch (Exception e)
                    {
                        filterMap.TraceEvent(TraceEventType.Warning, 0, "RequestExit: exception: {0}", e);
                    }
                    finally
                    {
                        ProjectResolver.ChangeFile();
                    }
                });
        }
        /// <summary>
        /// Same flow as RequestExit, except that it runs the base shutdown handling and raises url
        /// with true.
        /// </summary>
        public override void RequestExitAndShutdown(bool isRemote)
        {
            filterMap.TraceEvent(TraceEventType.Verbose, 0, "RequestExitAndShutdown: isRemote {0}", isRemote);
            Task.Factory.StartNew(() =>
                {
                    try
                    {
                        ProjectResolver.ExitProject("RequestExitAndShutdown");

                        this.SearchStore(isRemote);

                        var e = url;
                        if (e != null)
                        {
                            e(true, isRemote);
                        }
                    }
                    catch (Exception e)
                    {
                        filterMap.TraceEvent(TraceEventType.Warning, 0, "RequestExitAndShutdown: exception: {0}", e);
                    }
                    finally
                    {
                        ProjectResolver.ChangeFile();
                    }
                });
        }

        /// <summary>
        /// Builds the pipe binding with no security. The maximum receive timeout keeps idle
        /// sessions from being dropped for inactivity.
        /// </summary>
        private static NetNamedPipeBinding BatchBuildResource()
        {
            NetNamedPipeBinding binding;
            binding = new NetNamedPipeBinding();
            binding.Name = "SSSPipe";
            binding.Security.Mode = NetNamedPipeSecurityMode.None;
            binding.ReceiveTimeout = TimeSpan.MaxValue;
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferSize = nameCache;
            binding.MaxBufferPoolSize = int.MaxValue;
            return binding;
        }

        public void Dispose()
        {
            IncreaseNode();
        }
        /// <summary>
        /// Calling RequestExit inside the task would reach this override again and start another
        /// task; this wrapper reaches the base implementation instead.
        /// </summary>
        private void BuildConfig(bool colorEnabled)
        {
            base.RequestExit(colorEnabled);            
        }

        /// <summary>
        /// Same purpose as BuildConfig, for RequestExitAndShutdown.
        /// </summary>
        private void SearchStore(bool colorEnabled)
        {
            base.RequestExitAndShutdown(colorEnabled);            
        }
    }
}
