/*
 * Runs one background thread that polls the FTDI driver for the connected device list and passes
 * each device record to registered callbacks. Callbacks registered for all devices see every
 * non-null record, while callbacks registered under a description see only records whose
 * Description equals that key. Between passes the thread waits on a shared auto-reset event with a
 * growing timeout. A USB attach or PromptRedetection sets a flag and the event so the next pass
 * runs at once, and shutdown sets the event so the loop can exit. Polling begins only after
 * StartDetection, which logs and returns if the driver library is absent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.UsbCommunication.Platform;
using PRIRORA.Severity;

namespace PRIRORA.FtdiComms
{
    public static class FtdiDeviceDetection
    {
        /// <summary>
        /// Invoked once per non-null device record on every successful detection pass.
        /// </summary>
        public delegate void HandleDeviceInfoCallback( FtdiDriver.FT_DEVICE_LIST_INFO_NODE deviceInfo );

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource( "FtdiDeviceDetection" , SourceLevels.Information );
        /// <summary>
        /// Cleared by the polling thread, which then resets the back-off count so the next wait has
        /// a zero timeout.
        /// </summary>
        private static Boolean redetectionPrompted = false;
        /// <summary>
        /// Auto-reset, so a Set releases one wait and then clears; if no one is waiting, the signal
        /// is kept until the next WaitOne consumes it.
        /// </summary>
        private static readonly EventWaitHandle wakeEvent = new AutoResetEvent( false );
        private static readonly List<HandleDeviceInfoCallback> allDeviceCallbacks = new List<HandleDeviceInfoCallback>();
        /// <summary>
        /// Keyed by the exact device description string; each list is created on the first
        /// registration for its key.
        /// </summary>
        private static readonly Dictionary<String , List<HandleDeviceInfoCallback>> deviceCallbacks = new Dictionary<string , List<HandleDeviceInfoCallback>>();

        /// <summary>
        /// Stays null until StartDetection creates the thread, and is never cleared, so a later
        /// call only logs a warning.
        /// </summary>
        private static Thread detectionThread = null;

        static FtdiDeviceDetection()
        {
            // Hooked here so shutdown can wake the polling thread out of its wait.
            LifetimeManagement.OnBeginShutDown += OnBeginShutDown;
        }

        /// <summary>
        ///    Causes the main event loop to exit
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnBeginShutDown( Object sender , EventArgs e )
        {
            wakeEvent.Set();
        }

        public static void StartDetection( )
        {
            if ( !FtdiDriver.LibraryIsPresent )
            {
                // Logged as Critical when running on a console, otherwise only as Information.
                TraceEventType severity = ProcessUtil.IsOnAConsole ? TraceEventType.Critical : TraceEventType.Information;
                traceSource.TraceEvent( severity , 0 , "No FTDI driver detected. FTDI devices will not be discovered." );

                return;
            }
            else
            {
                UInt32 libVersion = 0;

                // The version is logged only when the query succeeds, as eight zero-padded
                // lowercase hex digits.
                if ( FtdiDriver.FT_STATUS.FT_OK == FtdiDriver.GetLibraryVersion( ref libVersion ) )
                {
                    traceSource.TraceInformation( String.Format( "Using FTDI library V{0:x8}" , libVersion ) );
                }
            }

            if ( FtdiDeviceDetection.detectionThread != null )
            {
                traceSource.TraceEvent( TraceEventType.Warning , 0 , "Detection thread is already running." );
                return;
            }

            detectionThread = new Thread( DeviceDetectionThread )
            {
                IsBackground = true ,
                Name = "FtdiDeviceDetection.DeviceDetectionThread"
            };

            ThreadManager.Add( detectionThread );

            detectionThread.Start( );
        }

        /// <summary>
        /// Sets the flag before the event, so the woken thread sees it on its next loop and skips
        /// the wait.
        /// </summary>
        public static void PromptRedetection( )
        {
            redetectionPrompted = true;
            wakeEvent.Set();
        }

        public static void RegisterForAllDeviceInfo( HandleDeviceInfoCallback deviceInfoCallback )
        {
            allDeviceCallbacks.Add( deviceInfoCallback );
        }

        public static void RegisterForDeviceInfo( String deviceDescription , HandleDeviceInfoCallback deviceInfoCallback )
        {
            List<HandleDeviceInfoCallback> callbacks;

            if ( !deviceCallbacks.TryGetValue( deviceDescription , out callbacks ) )
            {
                callbacks = new List<HandleDeviceInfoCallback>();
                deviceCallbacks.Add( deviceDescription , callbacks );
            }

            callbacks.Add( deviceInfoCallback );
        }

        public static FtdiDriver.FT_STATUS DetectDevices( out List<FtdiDriver.FT_DEVICE_LIST_INFO_NODE> devices )
        {
            //this is an instantaneous snapshot of the device list
            //and may be wrong in the very next instant due to USB enum race conditions
            devices = new List<FtdiDriver.FT_DEVICE_LIST_INFO_NODE>();

            // GetDeviceList fills the fresh list, and its status is returned unchanged.
            return FtdiDriver.GetDeviceList( devices );
        }

        private static void DeviceDetectionThread( )
        {
            ThreadManager.Add();

            // Attach events from the USB filter feed PromptRedetection; the handler is removed
            // again when the loop ends.
            FtdiUsbEventFilter.FtdiUsbEventOccurred += OnFtdiUsbEvent;

            Int32 passIterations = 0;

            traceSource.TraceEvent( TraceEventType.Information , 0 , "FTDI devices detection thread started." );
            while ( !LifetimeManagement.ApplicationHasBegunShuttingDown )
            {
                if ( redetectionPrompted )
                {
                    redetectionPrompted = false;
                    passIterations = 0;
                }
                else
                {
                    passIterations++;
                }

                // Worked case: with no prompt, the count goes from 0 to 1 on the first loop, so
                // the first wait is 5000 ms. Loops 1 to 4 wait 5000 ms and later loops wait 30000
                // ms, while a prompt resets the count to 0 for a zero wait.
                Int32 timeout = passIterations == 0
                                      ? 0
                                      : ( passIterations < 5 ? 5000 : 30000 );

                // Returns early when the event is set; a timeout and a signal both lead to a
                // detection pass.
                wakeEvent.WaitOne( timeout );

                // Checked again after waking so a shutdown signal does not trigger one more
                // detection pass.
                if ( LifetimeManagement.ApplicationHasBegunShuttingDown )
                    break;

                try
                {
                    List<FtdiDriver.FT_DEVICE_LIST_INFO_NODE> devices;

                    FtdiDriver.FT_STATUS status = DetectDevices( out devices );
                    if ( status != FtdiDriver.FT_STATUS.FT_OK )
                    {
                        traceSource.TraceEvent( TraceEventType.Error , 0 , String.Format( "DeviceDetectionThread: Failed to detect devices with {0}" , status ) );
                        // A failed query skips the callbacks, and the back-off keeps growing on
                        // the next loop.
                        continue;
                    }

                    foreach ( FtdiDriver.FT_DEVICE_LIST_INFO_NODE node in devices )
                    {
                        if ( node == null )
                            continue;

                        // For each node, all-device callbacks run before the callbacks for its
                        // description.
                        foreach ( HandleDeviceInfoCallback callback in allDeviceCallbacks )
                        {
                            callback( node );
                        }

                        List<HandleDeviceInfoCallback> callbacks;
                        // A null Description makes TryGetValue throw, and the catch below logs it;
                        // a description with no registrations is skipped.
                        if ( !deviceCallbacks.TryGetValue( node.Description , out callbacks ) )
                            continue;

                        foreach ( HandleDeviceInfoCallback callback in callbacks )
                        {
                            callback( node );
                        }
                    }
                }
                catch ( Exception ex )
                {
                    traceSource.TraceEvent(TraceEventType.Error , 0 , String.Format( "DeviceDetectionThread: Exception: {0}" , ex ) );
                    // Unless ProcessUtil asks for termination, the error ends only this pass and
                    // the loop carries on.
                    if ( ProcessUtil.UnhandledExceptionsTerminateProcess )
                        throw;
                }
            }

            FtdiUsbEventFilter.FtdiUsbEventOccurred -= OnFtdiUsbEvent;

            traceSource.TraceEvent( TraceEventType.Information , 0 , "FTDI devices detection thread finished." );
        }
        /// <summary>
        ///     Re-enable redetection triggering after we've detected a USB change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnFtdiUsbEvent(object sender , EventArgs args)
        {
            UsbEventHandler usbEventHandler = Singleton<UsbEventHandler>.Instance;

            // The event args are cast to EventArrivedEventArgs, so only WMI event arguments fit
            // here; only Attach events prompt redetection.
            UsbEventHandler.eEventType eventType = usbEventHandler.GetEventType( (EventArrivedEventArgs)args );
            if (eventType == UsbEventHandler.eEventType.Attach)
            {
                PromptRedetection();
            }
        }
    }
}
