using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using System.Threading;

namespace Project
{

    /// <summary>
    /// Links a communications channel to an IProjectClient. It runs incoming work requests on the
    /// client, sends back the results and reports when the client is ready.
    /// </summary>
    public class FileQueue
    {
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("ClientCommsHandler", true);

        public FileQueue(IProjectClient projectClient, TextFileInvoker channel)
        {
            this.projectClient = projectClient;
            commsChannel = channel;
            // Subscribes before the channel handlers are attached, so a ready change during setup
            // is still reported.
            this.projectClient.StateChanged += ClientOnStateChange;

            // Bit miss-leading. For server channels StateChanged seems to be raised the first time after the ClientLauncher has been instantiated
            //  even tho' the Comms Channel is 'Connected' - whatever connected means. ;-)

            commsChannel.idInstance += CommsChannelOnDataReceive;
            // Register for events
            commsChannel.userDataAvailable += CommsChannelOnCommsStateChange;
        }

        /// <summary>
        /// Callback when the state of the Client changes
        /// </summary>
        /// <param name="sender">The 'sender' object</param>
        /// <param name="e">The event arguments</param>
        private void ClientOnStateChange(object sender, EventArgs e)
        {
            // If we're now ready for sync, report back.
            if (commsChannel.CleanTextFile == ConditionStream.sessionPosition && projectClient.ReadyForLoadOrSave)
            {
                // Don't check for progress != 0%, as the Client may be performing a sync when it is launched but has yet to report progress
                commsChannel.FindDockingPane(new ClientStatusEventArgs()
                {
                    State = ClientState.ReadyForLoadSave
                });
            }

        }

        /// <summary>
        /// When the channel reaches sessionPosition it reports ready if the client already is. A
        /// disconnect sends the client back to MainMenu, which throws if the client is not ready
        /// yet.
        /// </summary>
        private void CommsChannelOnCommsStateChange(object sender, EventArgs e)
        {
            PackageInfo localArgs = e as PackageInfo;

            if ( localArgs != null )
            {
                trace.TraceEvent( TraceEventType.Verbose,0, "CommsChannelOnCommsStateChange {0}", localArgs.ChannelState );

                if ( localArgs.ChannelState == ConditionStream.sessionPosition )
                {
                    if ( projectClient.ReadyForLoadOrSave )
                    {
                        commsChannel.FindDockingPane( new ClientStatusEventArgs { State = ClientState.ReadyForLoadSave } );
                    }
                }
                else if ( localArgs.ChannelState == ConditionStream.Disconnected )
                {
                    projectClient.NotifyCommandModeChange( CommandMode.MainMenu );
                }
            }
            else
            {
                trace.TraceEvent( TraceEventType.Error,0, "CommsChannelOnCommsStateChange bad arg type {0}", e.GetType() );
            }
        }

        /// <summary>
        /// Callback when data is received over a Comms Channel
        /// </summary>
        /// <param name="sender">The 'sender' object</param>
        /// <param name="e">The event arguments - should be of type ClientWorkRequestEventArgs</param>
        private void CommsChannelOnDataReceive(object sender, EventArgs e)
        {
            // Check that Args can be converted to expected type
            ClientWorkRequestEventArgs args = e as ClientWorkRequestEventArgs;

            if (args == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CommsChannelOnDataReceive: Bad Request");
                return;
            }


            // Change Thread Priority if required
            ThreadPriority? oldPriority = null;

            if (args.Priority != null)
            {
                oldPriority = Thread.CurrentThread.Priority;
                // The request's priority applies only while Execute runs; finally restores the old
                // value even if Execute throws.
                Thread.CurrentThread.Priority = (ThreadPriority)args.Priority;

                trace.TraceEvent(TraceEventType.Verbose, 0, "CommsChannelOnDataReceive: Change priority to {0} (ARGS {1})", args.Priority.Value, args);
            }
            try
            {
                // Execute request
                args.Execute( this.projectClient );
            }
            finally
            {
                // Restore priority if required
                if (oldPriority != null)
                {
                    // If Execute throws, the exception escapes after this restore and no response
                    // is sent.
                    Thread.CurrentThread.Priority = (ThreadPriority)oldPriority;

                    trace.TraceEvent(TraceEventType.Verbose, 0, "CommsChannelOnDataReceive: Restore priority (ARGS {0})", args);
                }
            }

            // Enqueue response
            SendResponse(args);
        }

        /// <summary>
        /// Send failures are logged and not rethrown, so a broken peer cannot end the receive
        /// handler.
        /// </summary>
        private void SendResponse(EventArgs args)
        {
            // Send the event to the peer
            // Catch exceptions such as stale handles and carry on
            try
            {
                commsChannel.FindDockingPane(args);
            }
            catch (Exception response)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Exception when returning Request {0}", response);
            }
        }

        // Members...
        private readonly IProjectClient projectClient;
        private readonly TextFileInvoker commsChannel;
    }
}
