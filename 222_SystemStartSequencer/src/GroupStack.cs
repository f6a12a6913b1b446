/*
 * Hosts this object as a single-instance WCF service over a named pipe on the local machine, and
 * shuts that host down again on disposal. SelectPlugin builds the instance, attaches the two
 * supplied handlers, registers the ISystemStartSequencer endpoint and opens the host, which is
 * kept in nextWindow. Dispose runs SplitAction, which closes that host, falls back to Abort, and
 * clears the field. Progress and errors are traced through one static trace source shared by all
 * instances.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;

using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.SystemStartSequencerPelberiaLib;

namespace SystemStartSequencer
{
    public class GroupStack : ToolbarStack, IDisposable
    {
        /// Indicates which SeverityLogger.ActiveVersions entry the service should trace to the log file.
        /// Note: This constant is a workaround until using an obsolete SeverityLogger API is eliminated.
        const int _ActiveVersion = int.MaxValue;

        protected GroupStack(SystemStartSequencerPelberia propStoreSet, string nextSyncObject)
        : base(propStoreSet, nextSyncObject) { }

        /// <summary>
        /// Initializes and starts the SSS wcfService
        /// </summary>
        public static GroupStack SelectPlugin
        (
            SolutionStack                 propStoreSet,
            SolutionStack                 nextSyncObject,
            SystemStartSequencerPelberia   userDataMap,
            string                        lastNode
        )
        {
            // The static field has to be qualified with the type here because the string parameter
            // lastNode hides it inside this method.
            GroupStack.lastNode.TraceEvent
            (
                TraceEventType.Information,
                0,
                "StartService: Starting SSS Service"
            );

            GroupStack repeatBlock = new GroupStack(userDataMap, lastNode);
            // Both handlers are added with += onto the new instance's base members before the host
            // is opened, so they are in place before the service starts listening.
            repeatBlock.idCount += propStoreSet;
            repeatBlock.nextFilter += nextSyncObject;
            Uri targetNode = new Uri("net.pipe://localhost/SSS");
            // This ServiceHost constructor hosts the given object as the one service instance used
            // for every call, with the pipe URI as its base address.
            repeatBlock.nextWindow = new ServiceHost(repeatBlock, targetNode);

            Binding net16ItemsBinding = DefaultBindings.MakeLargeMessageNetPipeBinding();
            net16ItemsBinding.Name = "SSSPipe";

            repeatBlock.nextWindow.AddServiceEndpoint
                (typeof(ISystemStartSequencer), net16ItemsBinding, "pipe");

            try
            {
                repeatBlock.nextWindow.Open();

                GroupStack.lastNode.TraceEvent
                (
                    TraceEventType.Information,
                    0,
                    "StartService: The service is ready!"
                );
            }
            catch (CommunicationException uMileageLimit)
            {
                GroupStack.lastNode.TraceEvent
                (
                    TraceEventType.Error,
                    0,
                    "StartService: Exeption opening service: "
                      + uMileageLimit.Message
                );

                // A host that failed to open is aborted before the exception is rethrown, so the
                // caller receives no GroupStack and the failed host is torn down.
                repeatBlock.nextWindow.Abort();
                throw;
            }
            catch (TimeoutException uMileageLimit)
            {
                GroupStack.lastNode.TraceEvent
                (
                    TraceEventType.Error,
                    0,
                    "StartService: Exeption opening service: "
                      + uMileageLimit.Message
                );

                repeatBlock.nextWindow.Abort();
                throw;
            }

            return repeatBlock;
        }

        private void SplitAction()
        {
            lastNode.TraceEvent
            (
                TraceEventType.Information,
                0,
                "StopService."
            );

            // The null check makes a second Dispose do nothing, since the finally block below
            // always clears the field.
            if (nextWindow != null)
            {
                try
                {
                    // Exceptions from Close are only logged, so disposal does not throw for these
                    // two exception types.
                    nextWindow.Close();
                }
                catch (CommunicationException uMileageLimit)
                {
                    lastNode.TraceEvent
                    (
                        TraceEventType.Error,
                        0,
                        "StopService: exception: {0}",
                        uMileageLimit
                    );
                }
                catch (TimeoutException uMileageLimit)
                {
                    lastNode.TraceEvent
                    (
                        TraceEventType.Error,
                        0,
                        "StopService: exception: {0}",
                        uMileageLimit
                    );
                }
                finally
                {
                    // If Close failed or timed out, the host can be left in a state other than
                    // Closed, such as Faulted; Abort then tears it down without waiting.
                    if (nextWindow.State != CommunicationState.Closed)
                    {
                        lastNode.TraceEvent
                        (
                        TraceEventType.Error,
                        0,
                        "StopService: service was not closed, aborting the service..."
                        );
                        nextWindow.Abort();
                    }
                    nextWindow = null;
                }
            }
        }

        private static readonly SeverityTraceSource lastNode
            = new SeverityTraceSource("SystemStartSequencerServiceHost", SourceLevels.Information);

        /// <summary>
        /// Assigned by SelectPlugin before the host is opened, and reset to null by SplitAction.
        /// </summary>
        private ServiceHost nextWindow;

#region IDisposable Members

        public void Dispose()
        {
            SplitAction();
        }

        #endregion
    }
}
