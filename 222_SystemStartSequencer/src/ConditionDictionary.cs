/*
 * Self-hosts the ISystemStartSequencer WCF service on a local named pipe, with a single object of
 * this class as the service instance. The static RemoveControl factory builds that object, adds
 * its two XmlFile arguments to the inherited versionPosition and variableList members, then opens
 * the host and returns the object. Dispose stops the host through StopService, which tries a
 * graceful Close and falls back to Abort.
 */
#region Using Directives

using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.SystemStartSequencerService;
using PRIRORA.SystemStartSequencerPelberiaLib;
using PRIRORA.Utils.Platform;
using System;
using System.Diagnostics;
using System.ServiceModel;

#endregion

namespace SystemStartSequencer
{
    /*===========================================================================

    Description:    The server side of the SSS service, self-hosted with WCF
                    on a local named pipe endpoint

    ===========================================================================*/

    public class ConditionDictionary : ProcessStream, IDisposable
    {
        #region Class Data

        /// <summary>
        /// Equals int.MaxValue, 2147483647.
        /// </summary>
        private const int MaxInt32Value = 0x7FFFFFFF;

        // Instances

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SystemStartSequencerServiceHost", SourceLevels.Information);

        #region Service Host related

        // SSS_SvcHost service to talk to
        private ServiceHost servicesHost;

        #endregion Service Host related

        #endregion Class Data

        #region Class Construction

        /// <summary>
        /// Protected, so code outside this class and its subclasses obtains instances only through
        /// RemoveControl, which also opens the host.
        /// </summary>
        protected ConditionDictionary(SystemStartSequencerPelberia _sSSS, string _name) : base(_sSSS, _name)
        {
        }


        #endregion Class Construction

        #region SSS service task related

        /// <summary>
        /// Returns an object whose host is already open; if Open fails, the caller gets the
        /// exception instead of an object.
        /// </summary>
        public static ConditionDictionary RemoveControl(XmlFile _request, XmlFile _store, SystemStartSequencerPelberia _sSSS, string _name)
        {
            ConditionDictionary activeObject = null;

            traceSource.TraceEvent(TraceEventType.Information, 0, "StartService: Starting SSS Service");

            activeObject = new ConditionDictionary(_sSSS, _name);

            // Both additions happen before the host opens, so they are in place before any client
            // call can arrive.
            activeObject.versionPosition += _request;
            activeObject.variableList += _store;

            Uri baseAddress = new Uri("net.pipe://localhost/SSS");

            // Passing the object rather than a type makes the host dispatch every call to this one
            // instance.
            activeObject.servicesHost = new ServiceHost(activeObject, new Uri[] { baseAddress });
            System.ServiceModel.Channels.Binding sssPipeBinding = DefaultBindings.MakeLargeMessageNetPipeBinding();
            sssPipeBinding.Name = "SSSPipe";
            activeObject.servicesHost.AddServiceEndpoint(typeof(ISystemStartSequencer), sssPipeBinding, "pipe");
            try
            {
                activeObject.servicesHost.Open();
                traceSource.TraceEvent(TraceEventType.Information, 0, "StartService: The service is ready!");
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                                                "StartService: Exeption opening service: " + e.Message);
                // A host whose Open failed cannot be closed normally, so it is aborted before the
                // rethrow; throw keeps the original stack trace.
                activeObject.servicesHost.Abort();

                // Forward the exception
                throw;
            }

            return activeObject;
        }

        // Closes the service host, aborting it if it could not be closed

        private void StopService()
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "StopService.");

            if (servicesHost != null)
            {
                try
                {
                    servicesHost.Close();
                }
                catch (CommunicationException e)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                                    "StopService: exception: {0}",
                                                    e);
                }
                catch (TimeoutException e)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0,
                                                    "StopService: exception: {0}",
                                                    e);
                }
                finally
                {
                    // Runs after a clean Close, after the caught exceptions and also when any
                    // other exception leaves Close, so the host never stays half open.
                    if (servicesHost.State != CommunicationState.Closed)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                                                        "StopService: service was not closed, aborting the service...");

                        servicesHost.Abort();
                    }

                    // Clearing the field makes later calls, such as a second Dispose, skip the
                    // shutdown and only write the trace line.
                    servicesHost = null;
                }
            }
        }

        #endregion SSS service task related

        #region IDisposable implementation

        public void Dispose()
        {
            StopService();
        }

        #endregion IDisposable implementation
    }
}
