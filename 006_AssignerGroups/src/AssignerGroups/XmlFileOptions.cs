using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// Collects control to function assignment requests and makes the assignments on a background thread
    /// </summary>
    internal class XmlFileOptions
    {
        /// <summary>
        /// Source for recording trace messages about this assigner
        /// </summary>
        private static readonly SeverityTraceSource Source = new SeverityTraceSource( "GroupContentAssigner", true );

        /// <summary>
        /// Dictionary of routes to be assigned. If a control has multiple routes, only the last one will be applied
        /// </summary>
        private Dictionary<ulong, ConditionTable> myAssignedRoutes;

        /// <summary>
        /// Auto-reset, so several CheckAction calls made before the worker wakes collapse into one
        /// wake-up, and the worker then drains everything queued so far in a single pass.
        /// </summary>
        private readonly AutoResetEvent waitMakeAssignmentSync = new AutoResetEvent( false );

        /// <summary>
        /// Guards every read and write of myAssignedRoutes, since CheckAction runs on caller
        /// threads while the worker swaps the dictionary out.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Constructs a new XmlFileOptions object
        /// </summary>
        public XmlFileOptions()
        {
            // Start the assignment thread up
            Thread assignmentThread = new Thread( MakeAssignmentsMethod )
            {
                IsBackground = true,
                Name = "Grouping Make Assignment",
                Priority = ThreadPriority.Normal
            };

            // Registered with ThreadManager before Start so the thread is known before it can run
            // any work.
            ThreadManager.Add( assignmentThread );
            assignmentThread.Start();
        }

        /// <summary>
        /// Perform Action Method: Creates an entry in the Assigned Routes dictionary, and signals the assignment thread
        /// </summary>
        /// <param name="device">device to assign on on</param>
        /// <param name="grouping">grouping we search for</param>
        public void CheckAction( NetworkControlId device, NetworkFunctionId grouping )
        {
            // Built outside the lock to keep the locked section short.
            ConditionTable assignments = new ConditionTable( device, grouping );

            // The dictionary is keyed by device.HashU64, so two requests for the same control
            // before the worker drains leave only the later one; requests for different controls
            // are all kept.
            lock ( syncRoot )
            {
                // Check if dictionary is initialized and already contains an entry with the same controlId as myControlId.
                if ( this.myAssignedRoutes != null && this.myAssignedRoutes.ContainsKey( device.HashU64 ) )
                {
                    // Remove the existing route and Add a new one
                    this.myAssignedRoutes[ device.HashU64 ] = assignments;
                }
                else
                {
                    // The worker sets the field to null after each drain, so the first request
                    // after a drain creates a fresh dictionary.
                    if ( this.myAssignedRoutes == null )
                    {
                        // Initialize dictionary if needed.
                        this.myAssignedRoutes = new Dictionary<ulong, ConditionTable>();
                    }

                    // Add the route to the dictionary
                    this.myAssignedRoutes.Add( device.HashU64, assignments );
                }
            }

            // set the waitMakeAssignmentSync event, to signal the make assignment thread that there are
            // entries in myAssignedRoutes to process
            waitMakeAssignmentSync.Set();
        }

        /// <summary>
        /// Makes Assignment Thread Method
        /// </summary>
        private void MakeAssignmentsMethod()
        {
            // Registers the worker thread itself; the constructor registered it from the creating
            // thread.
            ThreadManager.Add();

            // Shutdown is checked only after a wake-up, so a worker blocked in WaitOne with
            // nothing queued stays blocked; it is a background thread and does not hold the
            // process open.
            while ( !LifetimeManagement.ApplicationHasBegunShuttingDown )
            {
                // wait for the waitMakeAssignmentSync to be signaled, signaled when entry added to myAssignedRoutes in CheckAction
                this.waitMakeAssignmentSync.WaitOne();

                // Taken out under the lock and then walked without it, so new requests can arrive
                // while assignments run and are picked up on the next pass.
                Dictionary<ulong, ConditionTable> automakingSet;

                // Lock the myAssignedRoutes and retrieve a reference to the current AssignedRoutes
                // then set myAssignedRoutes to null to start capturing assignment requests from a clean slate
                lock ( this.syncRoot )
                {
                    // Swapping the reference, rather than copying and clearing, hands this
                    // dictionary to the worker alone; CheckAction will only ever touch the new one
                    // it creates.
                    automakingSet = this.myAssignedRoutes;
                    this.myAssignedRoutes = null;
                }

                // If myAssignedRute is null do not process the thread body
                if ( automakingSet != null )
                {
                    // look through the dictionary 
                    foreach ( KeyValuePair<ulong, ConditionTable> assignment in automakingSet )
                    {
                        // Each assignment fails on its own: an exception is traced and the loop
                        // goes on to the next control instead of ending the thread.
                        try
                        {
                            // Retrieve the data [ controlId, functionId from the dictionary entry
                            NetworkControlId myDiscoveredGrouping = assignment.Value.SearchDevice;
                            // The location of each id travels with it into AssignById.
                            NetworkFunctionId myDiscoveredContent = assignment.Value.AllocateTemplate;

                            // Make Assignment
                            PRIRORA.AssignerLib.Assigner.TheAssigner.AssignById( myDiscoveredGrouping, myDiscoveredGrouping.Location,
                                myDiscoveredContent, myDiscoveredContent.Location );
                        }
                        catch ( Exception e )
                        {
                            // Add the following data to the trace
                            Source.TraceEvent(TraceEventType.Error, 0, "Assignment failed with {0}", e.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Private Class to hold control and function id's as a set. Only exists as a member within the XmlFileOptions
        /// class.
        /// </summary>
        private class ConditionTable
        {
            private readonly NetworkControlId controlId;

            private readonly NetworkFunctionId functionId;

            /// <summary>
            /// Constructs a new control and function id set
            /// </summary>
            /// <param name="controlId">control id to hold</param>
            /// <param name="functionId">function id to hold</param>
            public ConditionTable( NetworkControlId controlId, NetworkFunctionId functionId )
            {
                this.controlId = controlId;
                this.functionId = functionId;
            }

            /// <summary>
            /// retrieves control id held in container
            /// </summary>
            public NetworkControlId SearchDevice
            {
                get
                {
                    return this.controlId;
                }
            }

            /// <summary>
            /// retrieves function id held in container
            /// </summary>
            public NetworkFunctionId AllocateTemplate
            {
                get
                {
                    return this.functionId;
                }
            }
        }
    }
}
