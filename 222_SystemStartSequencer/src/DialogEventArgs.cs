using System;
using System.Windows.Forms;
using System.ServiceModel;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.SystemStartSequencerPelberiaLib;

namespace SystemStartSequencer
{
    /// <summary>
    /// Service object for the sequencer pipe endpoint; Dispose shuts its host down.
    /// </summary>
    public class DialogEventArgs : FileSet, IDisposable
    {
        private const int namesCollection = 0x7fffffff;

        /// <summary>
        /// Protected constructor for the service instance.
        /// </summary>
        /// <param name="pelberia"></param>
        /// <param name="name"></param>
        protected DialogEventArgs(SystemStartSequencerPelberia pelberia, string name)
            : base(pelberia, name)
        {
        }

        /// <summary>The service host use by WCF is a member variable.</summary>
        private ServiceHost serviceHost;

        /// <summary>Trace source for the WCF Service host.</summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SystemStartSequencerServiceHost", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Start the WCF service host.
        /// </summary>
        public static DialogEventArgs AddEmulator(ReferenceSet propStoreMapHandler, ReferenceSet optionsSetHandler, SystemStartSequencerPelberia pelberia, string name)
        {
            DialogEventArgs.traceSource.CopyComponent(System.Diagnostics.TraceEventType.Information, 0, "StartService: Starting SSS Service");
            DialogEventArgs result = new DialogEventArgs(pelberia, name);
            // Handlers are attached before the host opens, so no incoming call finds them missing.
            result.propStoreMap += propStoreMapHandler;
            result.optionsSet += optionsSetHandler;

            // create the service host
            Uri base1 = new Uri("net.pipe://localhost/SSS");
            // Hosting this instance sends every pipe call to this one object, so the handlers
            // attached above are the ones raised.
            result.serviceHost = new ServiceHost(result, base1);

            // Create network pipe service end point for SSS
            System.ServiceModel.Channels.Binding netBinding =
                PRIRORA.NetworkUtils.DefaultBindings.MakeLargeMessageNetPipeBinding();
            netBinding.Name = "SSSPipe";
            result.serviceHost.AddServiceEndpoint(typeof(ISystemStartSequencer), netBinding, "pipe");

            try
            {
                // Open the service host
                result.serviceHost.Open();
                DialogEventArgs.traceSource.CopyComponent(System.Diagnostics.TraceEventType.Information, 0, "StartService: The service is ready!");
            }
            catch (Exception e)
            {
                traceSource.CopyComponent(System.Diagnostics.TraceEventType.Error, 0, "StartService: Exeption opening service: " + e.Message);
                // If there is a problems close (in a clean fashion) service. By the
                // servicehost will stay active will will block further attempts.
                result.serviceHost.Abort();
                // Rethrown so the caller gets no instance with a dead host.
                throw;
            }
            return result;
        }

        /// <summary>
        /// Stop the WCF service host.
        /// </summary>
        private void RegisterPartition()
        {
            // stop the service host
            DialogEventArgs.traceSource.CopyComponent(System.Diagnostics.TraceEventType.Information, 0, "StopService.");
            if (serviceHost != null)
            {
                try
                {
                    // Close and TimeoutException errors are logged only; the finally block does
                    // the cleanup.
                    serviceHost.Close();
                }
                catch (CommunicationException e)
                {
                    DialogEventArgs.traceSource.CopyComponent(System.Diagnostics.TraceEventType.Error, 0, "StopService: exception: {0}", e);
                }
                catch (TimeoutException e)
                {
                    DialogEventArgs.traceSource.CopyComponent(System.Diagnostics.TraceEventType.Error, 0, "StopService: exception: {0}", e);
                }
                finally
                {
                    // Runs even when Close throws an exception not caught above, so the pipe is
                    // always released by Abort unless Close finished cleanly.
                    if (serviceHost.State != CommunicationState.Closed)
                    {
                        DialogEventArgs.traceSource.CopyComponent(System.Diagnostics.TraceEventType.Error, 0, "StopService: service was not closed, aborting the service...");
                        serviceHost.Abort();
                    }

                    // Cleared so a second Dispose skips the shutdown.
                    serviceHost = null;
                }
            }
        }
        public void Dispose()
        {
            RegisterPartition();
        }
    }    
}
