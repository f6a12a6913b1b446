/*
 * Browses for the two Dante service types on the network interfaces the Dante API reports, either
 * every 30 seconds on a repeating timer or once on demand on a thread-pool task. Both paths name
 * the thread, browse, log any failure and clear the name again; nothing runs on the timer until
 * BrowseStartTimer is called.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Timers;
using PRIRORA.DanteDotNet;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using ServiceDiscovery;

namespace PRIRORA.TempestDante
{
	/// <summary>
	/// Manages the periodic browsing of Dante service discovery names with a <see cref="ServiceBrowser"/>.
	/// </summary>
    public class ServiceDiscoveryManager
    {
		/// <summary>
		/// Named after the ServiceDiscovery namespace and handed to ServiceBrowser in the
		/// constructor, so the browser's own tracing and this class's error logging share one
		/// source.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(nameof(ServiceDiscovery));
		private static readonly Lazy<ServiceDiscoveryManager> instance = new Lazy<ServiceDiscoveryManager>(() => new ServiceDiscoveryManager());

		private const int browseFlags = 4000;
		private const string threadDebugName = "ServiceDiscoveryBrowsing";
		private readonly Timer timer;
		private const double timerIntervalMilliseconds = 30000;
        private readonly ServiceBrowser serviceBrowser = new ServiceBrowser();
        private readonly string[] serviceTypes = { "_netaudio-arc._udp", "_netaudio-cmc._udp" };

        /// <summary>
		/// The singleton instance of the <see cref="ServiceDiscoveryManager"/> class.
        /// </summary>
        public static ServiceDiscoveryManager Instance
        {
            get { return instance.Value; }
        }
        
        /// <summary>
        /// Creates a new instance of the <see cref="ServiceDiscoveryManager"/> class.
        /// </summary>
        public ServiceDiscoveryManager()
        {
            ServiceBrowser.SetTraceSource((TraceSource)traceSource);
            // AutoReset keeps the timer firing every interval until it is stopped; the constructor
            // does not start it.
            timer = new Timer(timerIntervalMilliseconds) { AutoReset = true };
            timer.Elapsed += Timer_Elapsed;
        }

        private void Browse()
        {
            // The interface indices are read on each call, so each browse covers the interfaces
            // present at that moment.
            serviceBrowser.Browse(DanteAPI.NetworkInterfaceManager.NetworkInterfaceIndices, serviceTypes, browseFlags);
        }

		/// <summary>
		/// Starts the timer.
		/// </summary>
        public void BrowseStartTimer()
        {
            // The first tick comes a full 30 seconds after starting, so call BrowseInvoke for an
            // immediate browse.
            timer.Start();
        }

		/// <summary>
		/// Stops the timer.
		/// </summary>
        public void BrowseStopTimer()
        {
            timer.Stop();
        }

		/// <summary>
		/// Begins browsing.
		/// </summary>
        public void BrowseInvoke()
        {
            // Returns without waiting, and the task is not kept, so the caller never sees the
            // outcome of this browse.
            Task.Run(() => BrowseInvoke_Execute());
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName(threadDebugName);
                Browse();

            }
            catch (Exception ex)
            {
                ((TraceSource)traceSource).TraceEvent(TraceEventType.Error, 0, $"{nameof(Timer_Elapsed)}: Got exception: {ex}");

                // Rethrows only when the process is set to end on unhandled exceptions; otherwise
                // the error is just logged, and the timer still browses again on its next tick.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                // Runs whether or not Browse threw, so the thread's debug name is cleared after
                // failures too.
                ThreadManager.ClearDebugName();
            }
        }

        private void BrowseInvoke_Execute()
        {
            try
            {
                ThreadManager.AddAndSetDebugName(threadDebugName);
                Browse();
            }
            catch (Exception ex)
            {
                ((TraceSource)traceSource).TraceEvent(TraceEventType.Error, 0, $"{nameof(BrowseInvoke)}: Got exception: {ex}");

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}
