/*
 * Hosts a ControlLayout-derived object as a WCF service over a local named pipe. SearchEmulator
 * builds the instance, attaches two OutlineProvider arguments to inherited members, registers one
 * ISystemStartSequencer endpoint and opens the host. Dispose stops the host through ProcessMethod
 * and falls back to Abort when a graceful close fails.
 */
using System;
using System.Diagnostics;
using PRIRORA.SystemStartSequencerPelberiaLib;

using PRIRORA.Severity;

using System.ServiceModel;
using System.ServiceModel.Channels;

using PRIRORA.NetworkUtils;
using PRIRORA.SystemStartSequencerService;


namespace SystemStartSequencer
{
    /// <summary>
    /// Init Service of Sss
    /// </summary>
    public class PluginSerializer : ControlLayout, IDisposable
        // The service hosting the Sss
    {
        /// <summary>
        /// Protected, so outside callers must use SearchEmulator, which also opens the host.
        /// </summary>
        protected PluginSerializer(SystemStartSequencerPelberia currentData, string lockEnabled)
            : base(currentData, lockEnabled)
        {
        }



        private static readonly SeverityTraceSource _Logger = new SeverityTraceSource("SystemStartSequencerServiceHost", SourceLevels.Information);
        /// <summary>
        /// Null means no host is running; SearchEmulator sets it and ProcessMethod clears it.
        /// </summary>
        ServiceHost serviceHost = null;


        /// <summary>
        /// The last two arguments go to the base constructor, and the first two are combined into
        /// inherited members with +=.
        /// </summary>
        public static PluginSerializer SearchEmulator(OutlineProvider currentData, OutlineProvider lockEnabled, SystemStartSequencerPelberia lastOptions, string lastWrapper)
        {
            PluginSerializer that;
            PluginSerializer._Logger.TraceEvent(TraceEventType.Information, 0,
              "StartService: Starting SSS Service");

            that = new PluginSerializer(lastOptions, lastWrapper);
            that.windowHeader += currentData;
            that.variableCount += lockEnabled;

            Uri serviceUri = new Uri("net.pipe://localhost/SSS");
            // The host is given this object rather than a type, so every client call is served by
            // the same instance.
            that.serviceHost = new ServiceHost(that, serviceUri);
            Binding binding = DefaultBindings.MakeLargeMessageNetPipeBinding();
            binding.Name = "SSSPipe";

            // Setup the local endpoint
            that.serviceHost.AddServiceEndpoint(typeof(ISystemStartSequencer),
                                binding,
                                "pipe");

            try
            {
                that.serviceHost.Open();
                PluginSerializer._Logger.TraceEvent(TraceEventType.Information, 0,
                  "StartService: The service is ready!");

            }
            catch (Exception e)
            {
                PluginSerializer._Logger.TraceEvent(TraceEventType.Error, 0,
                "StartService: Exeption opening service: " + e.Message);
                // Abort releases the partly opened host, and the rethrow means the caller receives
                // no instance to dispose.
                that.serviceHost.Abort();
                throw;
            }
            return that;

        }

        /// <summary>
        /// Only communication and timeout failures from Close are caught and logged, and any other
        /// exception propagates after the finally block.
        /// </summary>
        void ProcessMethod()
        {
            PluginSerializer._Logger.TraceEvent(TraceEventType.Information, 0, "StopService.");
            if (serviceHost != null)
            {
                try
                {
                    serviceHost.Close();
                }
                catch (CommunicationException e)
                {
                    PluginSerializer._Logger.TraceEvent(TraceEventType.Error, 0, 
                    "StopService: exception: {0}", e);
                }
                catch (TimeoutException e)
                {
                    PluginSerializer._Logger.TraceEvent(TraceEventType.Error, 0, 
                    "StopService: exception: {0}", e);
                }
                finally
                {

                    // Runs after any outcome of Close, and any state other than Closed, such as
                    // Faulted, is forced down with Abort.
                    if (serviceHost.State != CommunicationState.Closed)
                    {
                        PluginSerializer._Logger.TraceEvent(TraceEventType.Error, 0, 
                        "StopService: service was not closed, aborting the service...");
                        serviceHost.Abort();
                    }
                    // Once the field is cleared, a second call or Dispose only logs and skips the
                    // shutdown.
                    serviceHost = null;
                }

            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            ProcessMethod();
        }

        #endregion
    }
}
