#region Using Directives

using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.UtilsLib;

#endregion

// ReSharper disable InconsistentlyNamedVariables

namespace PRIRORA.TempestDante
{
    /// <summary>
    ///   <see cref="IDisposable" /> helper class that encapsulates its own
    ///   <see cref="BlockingCollection{T}" />, <see cref="Thread" />, and event
    ///   handlers (for <see cref="Browser.NodeAdded" />, <see cref="Browser.NodeModified" />, and
    ///   <see cref="Browser.NodeRemoved" />) to process <see cref="Browser" /> activity.  On its own
    ///   <see cref="Thread" /> a thread-safe producer/consumer queue is used to process <see cref="Browser" /> activity
    ///   against the supplied <see cref="TempestDanteEnvironment" />s.  Once
    ///   <see cref="StartNetworkActivityProcessingThread" /> has been called, <see cref="Browser.NodeAdded" />,
    ///   <see cref="Browser.NodeModified" />, and <see cref="Browser.NodeRemoved" /> events are monitored.
    /// </summary>
    internal sealed class BrowserActivityProcessor : IDisposable
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource(
            "TempestDante.BrowserActivityProcessor",
            SourceLevels.Information );

        private readonly CancellationTokenSource _netActivityThreadCancellationTokenSource = new CancellationTokenSource();
        private readonly ActivatorLoaderConditionInfo _contextHandle;
        private readonly TempestDanteEnvironment[] _tempestDanteEnvironments;
        /// <summary>
        /// Unbounded FIFO, so browser callbacks never block on Add; activities are handled in the
        /// order the browser raised them.
        /// </summary>
        private readonly BlockingCollection<NetworkActivity> _netActivityQueue = new BlockingCollection<NetworkActivity>( new ConcurrentQueue<NetworkActivity>() );
        private readonly int[] _deviceIndexAffiliation;
        /// <summary>
        /// Volatile because it is written by Start/Stop on the caller's thread and read in the loop
        /// on the processing thread.
        /// </summary>
        private volatile bool _active;
        private readonly Thread _netActivityThread;

        private BrowserActivityProcessor( ActivatorLoaderConditionInfo contextHandle, TempestDanteEnvironment[] tempestDanteEnvironments, int[] deviceIndexAffiliation )
        {
            _contextHandle = contextHandle;
            _tempestDanteEnvironments = tempestDanteEnvironments;
            _deviceIndexAffiliation = deviceIndexAffiliation;
            // Background so a thread still waiting on the queue cannot keep the process alive. The
            // thread is built once and a Thread can only be started once, so start after stop on
            // the same instance throws.
            _netActivityThread = new Thread( NetworkActivityThreadCallback ) { IsBackground = true, Name = "TempestDante.BrowserActivityProcessor.NetworkActivityThread" };
        }

        /// <summary>
        ///   Static factory method for creating an instance of <see cref="BrowserActivityProcessor" />.
        /// </summary>
        /// <param name="contextHandle">
        ///   <see cref="ActivatorLoaderConditionInfo" /> supplying the browser, the device index allocation and the
        ///   tracking of browsed nodes.
        /// </param>
        /// <param name="networkConfigProvider">Source of the configured network interfaces to browse on.</param>
        /// <param name="tempestDanteEnvironments">
        ///   <see cref="TempestDanteEnvironment" /> on which to carry out the work of the
        ///   <see cref="BrowserActivityProcessor" />.
        /// </param>
        /// <returns>An instance of <see cref="BrowserActivityProcessor" />, or <c>null</c> if browsing is not to be undertaken.</returns>
        public static BrowserActivityProcessor Create( ActivatorLoaderConditionInfo contextHandle, IProvidesConfiguredInterfaces networkConfigProvider, TempestDanteEnvironment[] tempestDanteEnvironments )
        {
            // Checked before the waiting test, so an explicit no-configure setting wins even while
            // a specification is still pending.
            if( networkConfigProvider.DoNotConfigure() )
            {
                Trace.TraceEvent( TraceEventType.Warning, 0, "TempestDante.Browsing: browsing will not be undertaken." );
                return null;
            }

            if( networkConfigProvider.IsStillWaitingForSpecification() )
            {
                Trace.TraceEvent( TraceEventType.Information, 0, "TempestDante.Browsing: browsing can not be undertaken yet." );
                return null;
            }

            int[] browsePortalIds;
            var networkManagerInterfaces = networkConfigProvider.ConfiguredInterfaces;
            // A null interface set passes null port ids to the browser, which then browses on its
            // defaults.
            if( networkManagerInterfaces != null )
            {
                var selectedManagerInterfaces = networkManagerInterfaces.Select( nmi => nmi.Value ).ToArray();
                Trace.TraceEvent( TraceEventType.Information, 0, "TempestDante.Browsing: browsing will use {0}.", selectedManagerInterfaces.Select( mi => mi.Name ).AsString( false, true, " " ) );
                browsePortalIds = selectedManagerInterfaces.Select( mi => mi.Index ).ToArray();
            }
            else
            {
                Trace.TraceEvent( TraceEventType.Information, 0, "TempestDante.Browsing: explicit network interface configuration has not been carried out; browsing will use defaults." );
                browsePortalIds = null;
            }

            // The environments are copied so later changes to the caller's collection do not alter
            // which environments are notified.
            return new BrowserActivityProcessor( contextHandle, tempestDanteEnvironments.ToArray(), browsePortalIds );
        }

        /// <summary>
        ///   Start network activity processing.
        /// </summary>
        /// <returns>
        ///   Flag indicating network activity processing was started (<c>true</c>), or was already running (<c>false</c>).
        /// </returns>
        public bool StartNetworkActivityProcessingThread()
        {
            if( _active )
                return false;

            // Registered and marked active before Start so the thread never sees _active false on
            // its first loop test.
            ThreadManager.Add( _netActivityThread );
            _active = true;
            _netActivityThread.Start();
            return true;
        }

        /// <summary>
        ///   Stop network activity processing.
        /// </summary>
        /// <returns>
        ///   Flag indicating network activity processing was asked to stop (<c>true</c>), or was not running (<c>false</c>).
        /// </returns>
        public bool StopNetworkActivityProcessingThread()
        {
            if( !_active )
                return false;

            // Cancelling makes GetConsumingEnumerable throw OperationCanceledException on the
            // processing thread; the outer catch ends the thread quietly, after the inner finally
            // has unhooked the browser.
            _netActivityThreadCancellationTokenSource.Cancel();
            _active = false;
            return true;
        }

        private void StartBrowsing()
        {
            var browser = _contextHandle.LoadCondition;
            // Handlers are hooked before Start so no node found at startup is missed.
            browser.NodeAdded += OnNodeAdded;
            browser.NodeModified += OnNodeModified;
            browser.NodeRemoved += OnNodeRemoved;
            browser.Start( _deviceIndexAffiliation );
        }

        private void StopBrowsing()
        {
            var browser = _contextHandle.LoadCondition;
            // Stopped before unhooking so no event arrives after its handler is gone; unhooked in
            // reverse order of hooking.
            browser.Stop();
            browser.NodeRemoved -= OnNodeRemoved;
            browser.NodeModified -= OnNodeModified;
            browser.NodeAdded -= OnNodeAdded;
        }

        private void NetworkActivityThreadCallback()
        {
            ThreadManager.Add();

            try
            {
                // Browsing starts on the processing thread, so the browser only runs while
                // something is consuming the queue.
                StartBrowsing();
                try
                {
                    // The outer loop re-enters the consuming enumerable only if it ends without
                    // cancellation, which happens once CompleteAdding has been called and the
                    // queue is drained.
                    while( _active && !LifetimeManagement.ApplicationIsShuttingDown )
                        foreach( var netActivity in _netActivityQueue.GetConsumingEnumerable( _netActivityThreadCancellationTokenSource.Token ) )
                            foreach( var tempestDanteEnvironment in _tempestDanteEnvironments.WhereNodeFiltersAccept( netActivity.Node ) )
                                netActivity.Process( tempestDanteEnvironment );
                }
        	    finally
        	    {
					StopBrowsing();
				}
			}
            catch( Exception ex )
            {
                // Every failure ends here and the thread exits; queued activity left behind is
                // dropped. The cancellation used to stop is a normal end and is not traced.
                if( ex is OperationCanceledException && _netActivityThreadCancellationTokenSource.IsCancellationRequested )
                    return;
                Trace.TraceEvent( TraceEventType.Critical, 0, "NetworkActivityThreadCallback encountered exception: {0}", ex );
            }
        }

        private void EnqueueNetworkActivity( NodeSpecification node, Action<TempestDanteEnvironment, NodeSpecification> networkActivityAction )
        {
            // Quick exit after Dispose; Add can still race with CompleteAdding, which the catch
            // below handles.
            if( _netActivityQueue.IsAddingCompleted )
                return;

            try
            {
                _netActivityQueue.Add( new NetworkActivity( node, networkActivityAction ) );
            }
            catch( InvalidOperationException ex )
            {
                Trace.TraceEvent( TraceEventType.Error, 0, "Failed to enqueue network activity for processing: " + ex.Message );
                // Rethrown only when unhandled exceptions would end the process anyway; otherwise
                // the activity is dropped after logging.
                if( ProcessUtil.UnhandledExceptionsTerminateProcess )
                    throw;
            }
        }

        private void AllocateDeviceIndex( SolteRen.Browsing.Device device )
        {
            // Only Dante-enabled devices with a readable id get an index; others pass through with
            // none.
            if( !device.IsDanteEnabled )
                return;

            var deviceId = device.SafelyGetDeviceId();
            if( deviceId == null )
                return;

            var danteDeviceMapping = _contextHandle.FormatLine;
            var deviceIndex = danteDeviceMapping.AllocateIndexToDevice( deviceId );
            // -1 means no index could be allocated, so nothing is committed.
            if( deviceIndex == -1 )
                return;

            danteDeviceMapping.CommitAllocation( deviceId );
        }

        private void OnNodeAdded( object sender, NodeEventArgs e )
        {
            var node = e.Node;
            // The index is allocated and the tracking updated before queuing, so environments see
            // the node with its index in place.
            AllocateDeviceIndex( node.Device );
            _contextHandle.CheckMenu.ReplaceControl( node );
            EnqueueNetworkActivity( node, ( tdEnv, tempestDanteDeviceInfo ) => tdEnv.NetworkActivityHandler.ProcessNodeDetected( tempestDanteDeviceInfo ) );
        }

        private void OnNodeModified( object sender, NodeEventArgs e )
        {
            var node = e.Node;
            AllocateDeviceIndex( node.Device );
            _contextHandle.CheckMenu.ReplaceControl( node );
            EnqueueNetworkActivity( node, ( tdEnv, tempestDanteDeviceInfo ) => tdEnv.NetworkActivityHandler.ProcessNodeModified( tempestDanteDeviceInfo ) );
        }

        private void OnNodeRemoved( object sender, NodeEventArgs e )
        {
            var node = e.Node;
            // Removal neither frees the device index nor updates the tracking here; only the
            // environments are told.
            EnqueueNetworkActivity( node,
                               ( tdEnv, tempestDanteDeviceInfo ) =>
                               {
                                   Trace.TraceEvent( TraceEventType.Verbose, 0, "Notifying {0} of removal of {1}", tdEnv, tempestDanteDeviceInfo );
                                   tdEnv.NetworkActivityHandler.ProcessNodeRemoved( tempestDanteDeviceInfo );
                               } );
        }

        #region IDisposable Members

        /// <summary>
        ///   Dispose this instance, which stops accepting network activity and shuts down network activity handling;
        ///   the event handlers set for the <see cref="Browser" /> are unhooked when the processing thread ends.
        /// </summary>
        public void Dispose()
        {
            Dispose( true );
        }

        /// <summary>
        /// The usual dispose pattern; the false path, as from a finaliser, does nothing.
        /// </summary>
        private void Dispose( bool disposing )
        {
            if( !disposing )
                return;

            // Adding is closed first so no browser event can queue new work while stopping.
            _netActivityQueue.CompleteAdding();
            StopNetworkActivityProcessingThread();
        }

        #endregion
    }
}
