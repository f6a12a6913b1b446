/*
 * Hosts a single service instance behind a WCF ServiceHost and lets callers stop it or have it
 * shut down. NavigateTeltanex builds the instance, wires the start-progress handler, adds a
 * named-pipe endpoint with discovery plus a UDP discovery endpoint, and opens the host.
 * ReduceMethod, also reached through Dispose, closes or aborts that host. RequestExit and
 * RequestExitAndShutdown hand their work to a background task, which ends by raising activeTimer
 * with whether shutdown should follow.
 */
using System;
using System.Diagnostics;
using PRIRORA.SystemStartSequencerService;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Net;

namespace SystemStartSequencer
{
    /// <summary>
    /// Hosts the SystemStartSequencer service in a WCF ServiceHost
    /// </summary>
    public class TeltanexDesigner : EditorTree, IDisposable
    {
        #region Defnitions

        /// <summary>
        /// The flag is false when raised from the RequestExit path and true from the
        /// RequestExitAndShutdown path.
        /// </summary>
        public delegate void StreamDictionary(bool shutdownAfterExit);

        #endregion Definitions

        #region Events

        /// <summary>
        /// Raised on the background task after the base exit call returns, and only if that call
        /// did not throw.
        /// </summary>
        public event StreamDictionary activeTimer;

        #endregion Events

        #region Constants

        /// <summary>
        /// Trace Source
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = 
        new SeverityTraceSource("SystemStartSequencerServiceHost", SourceLevels.Information, true, false);

        #endregion

        #region Private Members
        /// <summary>
        /// WCF ServiceHost
        /// </summary>
        private ServiceHost host;

        #endregion

        #region Constructor

        /// <summary>
        /// Protected Constructor
        /// </summary>
        protected TeltanexDesigner()
        {
        }

        #endregion

        #region StartService

        /// <summary>
        /// Start an instance of SystemStartSequencer within a ServiceHost
        /// </summary>
        public static TeltanexDesigner NavigateTeltanex( Domain handler)
        {
            TraceSource.TraceEvent( TraceEventType.Information, 0, "StartService." );
            TeltanexDesigner obj = new TeltanexDesigner();
            // The handler is attached before the host opens, so progress reported by the first
            // client calls can reach it.
            obj.rootHandler += handler;

            Uri baseAddress = new Uri("net.pipe://localhost/SSS");

            EndpointDiscoveryBehavior discoveryBehaviour = new EndpointDiscoveryBehavior();
            // Discovery scope is the machine name, so probes can filter for this host; the pipe
            // address itself stays on localhost.
            discoveryBehaviour.Scopes.Add(new Uri("net.pipe://" + Dns.GetHostName()));

            // Passing an object instead of a type makes the host serve this one instance, which
            // needs the InstanceContextMode.Single behaviour set on the base class.
            obj.host = new ServiceHost(obj, baseAddress);
            NetNamedPipeBinding namedPipeBinding = new NetNamedPipeBinding();
            namedPipeBinding.Name = "SSSPipe";
            ServiceEndpoint se = obj.host.AddServiceEndpoint(typeof(ISystemStartSequencer),                   
                namedPipeBinding, "pipe");
            se.Behaviors.Add(discoveryBehaviour);

            UdpDiscoveryEndpoint udpDiscoveryEnpoint = new UdpDiscoveryEndpoint();
            obj.host.AddServiceEndpoint(udpDiscoveryEnpoint);
            
            // Without this behaviour the UDP discovery endpoint would not answer probes.
            ServiceDiscoveryBehavior binding = new ServiceDiscoveryBehavior();
            obj.host.Description.Behaviors.Add(binding);

            try
            {
                obj.host.Open();
                TraceSource.TraceEvent(TraceEventType.Information, 0, "The service is ready!" );
            }
            catch( CommunicationException ex )
            {
                TraceSource.TraceEvent( TraceEventType.Error, 0, "Server Exeption: " + ex.Message );
                // Aborting releases the half-opened host before the exception reaches the caller,
                // so the caller never gets an instance.
                obj.host.Abort();
                throw; // rethrow to the caller (e.g. if address already in use)
            }

            return obj;
        }
        #endregion

        #region StopService
        /// <summary>
        /// Stop the SystemStartSequencer
        /// </summary>
        public void ReduceMethod()
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0, "StopService.");
            // A null host means the service was already stopped, so repeated calls, such as
            // Dispose after ReduceMethod, do nothing.
            if (host != null)
            {
                try
                {
                    host.Close();
                }
                catch (CommunicationException ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "StopService: exception: {0}", ex);
                    // swallow as will abort below
                }
                catch (TimeoutException ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "StopService: exception: {0}", ex);
                    // swallow as will abort below
                }
                finally
                {
                    // Runs after a clean close and after a swallowed exception; any state other
                    // than Closed is forced down with Abort.
                    if (host.State != CommunicationState.Closed)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "StopService: service was not closed, aborting the service...");
                        host.Abort();
                    }
                    host = null;
                }
            }
        }
        #endregion

        #region RequestExit
        /// <summary>
        /// Request Shutdown of this SSS
        /// </summary>
        public override void RequestExit()
        {
            // Starting a task lets the service call return to the client at once instead of
            // waiting for the exit work.
            System.Threading.Tasks.Task.Factory.StartNew(DisconnectStub);
        }
        #endregion

        #region RequestExitAndShutdown

        /// <summary>
        /// Request Shutdown of this SSS and all processed started by this SSS
        /// </summary>
        public override void RequestExitAndShutdown()
        {
            System.Threading.Tasks.Task.Factory.StartNew(ListNetwork);
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Dispose for Using clause
        /// </summary>
        public void Dispose()
        {
            ReduceMethod();
        }
        #endregion
        #region Implementation
        private void RegisterTemplate()
        {
            // Calls the base class method rather than this override, so no second task is started.
            base.RequestExit();
        }

        private void DisconnectStub()
        {
            try
            {
                ProjectStack.ViewTextFile("RequestExit");

                RegisterTemplate();

                if (activeTimer != null)
                {
                    activeTimer(false);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged here because nothing observes the task that runs this
                // method.
                TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestExit: exception: {0}", ex);
            }
            finally
            {
                // Runs whether or not the exit steps succeeded.
                ProjectStack.EditClient();
            }
        }

        private void FormatQueue()
        {
            // Calls the base class method rather than this override, so no second task is started.
            base.RequestExitAndShutdown();
        }

        private void ListNetwork()
        {
            try
            {
                ProjectStack.ViewTextFile("RequestExitAndShutdown");

                FormatQueue();

                if (activeTimer != null)
                {
                    // True tells subscribers that shutdown should follow the exit.
                    activeTimer(true);
                }
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "RequestExitAndShutdown: exception: {0}", ex);
            }
            finally
            {
                // Runs whether or not the shutdown steps succeeded.
                ProjectStack.EditClient();
            }
        }
        #endregion
    }
}
