using System;
using System.Diagnostics;
using PRIRORA.Severity;
using System.ServiceModel;
using PRIRORA.NetworkUtils.Platform;
using System.ServiceModel.Channels;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.SystemStartSequencerPelberiaLib;

namespace SystemStartSequencer
{
    public class TreeNodeInvoker : LineFactory, IDisposable
    {
        #region Constants

        private const int cmdInfiniteTimeout = int.MaxValue;

        #endregion

        #region Private Data

        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("SystemStartSequencerServiceHost", SourceLevels.Information);
        private ServiceHost serviceHost;

        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Protected, so callers outside derived types get an instance only through Navigate, which
        /// also sets up the host.
        /// </summary>
        protected TreeNodeInvoker(SystemStartSequencerPelberia nextOutput, String urlCollection)
            : base(nextOutput, urlCollection)
        {
        }

        #endregion

        #region Public Methods

        public static TreeNodeInvoker Navigate(
            DatabaseCollection     nextOutput,
            DatabaseCollection     urlCollection,
            SystemStartSequencerPelberia   keywordsEnabled,
            String                        activeData)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "StartService: Starting SSS Service");

            TreeNodeInvoker treeNodeInvoker =
                new TreeNodeInvoker(keywordsEnabled, activeData);

            treeNodeInvoker.nameCount     += nextOutput;
            treeNodeInvoker.sessionCache += urlCollection;

            Uri baseAddress = new Uri("net.pipe://localhost/SSS");

            // Passing the object itself makes one instance serve every incoming call, so WCF
            // expects the service to use single instancing.
            treeNodeInvoker.serviceHost =
                new ServiceHost(treeNodeInvoker, baseAddress);

            Binding sendClose = DefaultBindings.MakeLargeMessageNetPipeBinding();
            sendClose.Name = "SSSPipe";

            treeNodeInvoker.serviceHost.AddServiceEndpoint(
                typeof(ISystemStartSequencer), sendClose, "pipe");

            try
            {
                // When Open fails, the host is aborted so the pipe
                // address is released, and the exception is rethrown so the caller never receives
                // a half-started instance.
                treeNodeInvoker.serviceHost.Open();

                traceSource.TraceEvent(TraceEventType.Information, 0,
                    "StartService: The service is ready!");
            }
            catch (Exception ce)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    $"StartService: Exeption opening service: {ce.Message}");

                treeNodeInvoker.serviceHost.Abort();

                throw;
            }

            return treeNodeInvoker;
        }

        #endregion

        #region Private Methods

        private void StopService()
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "StopService.");

            // Because the finally block sets serviceHost to null, a second Dispose call skips this
            // block.
            if (serviceHost != null)
            {
                try
                {
                    serviceHost.Close();
                }
                catch (CommunicationException exception)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "StopService: exception: {0}", exception);
                }
                catch (TimeoutException exception)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "StopService: exception: {0}", exception);
                }
                finally
                {
                    // This also runs when Close throws an exception that is not caught above; that
                    // exception still propagates after the abort. Abort tears the host down
                    // without waiting, so the pipe is released either way.
                    if (serviceHost.State != CommunicationState.Closed)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                            "StopService: service was not closed, aborting the service...");

                        serviceHost.Abort();
                    }

                    serviceHost = null;
                }
            }
        }

        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
            StopService();
        }

        #endregion
    }
}
