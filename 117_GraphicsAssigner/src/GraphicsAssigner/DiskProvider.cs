using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;
using AssignerGroups;

namespace GraphicsAssigner
{
    /// <summary>
    /// Assigns the representing control group.
    /// </summary>
    public class DiskProvider
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("StripEncoderLabelGroupAssigner", true);

        private readonly AssignerGroups.ServerLayout serverLayout;

        /// <summary>
        /// Path used to build the control group configured for a followed tile.
        /// </summary>
        private readonly string groupPath;

        /// <summary>
        /// Control group used when no configured tile is followed.
        /// </summary>
        private readonly FunctionGroupId defaultControlGroup;

        /// <summary>
        /// Lock protecting access to the active control group configurations
        /// </summary>
        private static readonly object InstancesLock = new object();

        /// <summary>
        /// All created assigners.
        /// </summary>
        private static readonly List<DiskProvider> Instances = new List<DiskProvider>();

        private readonly object pendingLock = new object();

        /// <summary>
        /// Cached next control group to assign.
        /// </summary>
        private FunctionGroupId nextControlGroup;

        /// <summary>
        /// Signal to wake up kick off next control thread.
        /// </summary>
        private readonly AutoResetEvent assignSignal = new AutoResetEvent(false);

        /// <summary>
        /// Actual next assignment.  pendingLock must be acquired prior to accessing.
        /// </summary>
        private PendingAssignment pendingAssignment;

        /// <summary>
        /// Control groups configured for each SNP connection.
        /// </summary>
        private static readonly Dictionary<int, int> TileControlGroups = new Dictionary<int, int>();

        /// <summary>
        /// Looks up the server layout, starts the assignment thread, subscribes to tile changes,
        /// registers in Instances, then queues the initial group. The thread starts before the
        /// first signal, so that signal is picked up rather than missed.
        /// </summary>
        public DiskProvider(ControlGroupId controlGroupId, string groupPath, FunctionGroupId defaultControlGroup)
        {
            // Find and setup each unique control group that we'll control.
            serverLayout = Singleton<GroupSite>.Instance.ExtractProject(controlGroupId);
            // Make sure we found every group.
            if (serverLayout == null)
            {
                // A missing layout is logged and thrown, so an assigner never exists without a
                // layout to assign to.
                Log.TraceEvent(TraceEventType.Error, 0, "Cannot find control group {0}", controlGroupId);
                throw new ArgumentException("StripEncoderLabelGroupAssigner: Cannot find control group " + controlGroupId);
            }

            // Set up "switch group" paths.
            this.groupPath = groupPath;
            this.defaultControlGroup = defaultControlGroup;

            // Kick off processing thread.
            var thread = new Thread(AssignThread)
            {
                IsBackground = true,
                Name = string.Format("StripEncoderLabelGroupAssigner {0} Assign Thread", controlGroupId),
            };

            // The thread is passed to ToolbarEventArgsServerLayout before it starts; AssignThread
            // makes the matching call from inside the thread.
            ToolbarEventArgsServerLayout.UncheckMethod(thread);
            thread.Start();

            // Subscribe to snp control
            ConsoleHardwareConfigStore.FollowDetailTileIdChanged += OnFollowDetailTileIdChanged;

            // Add to list of all managers.
            lock (InstancesLock)
            {
                // Registration happens after the thread is running, so DisableWindow never calls
                // UpdateNextControlGroup on an instance that has no consumer thread.
                Instances.Add(this);
            }

            // Send initial control group
            UpdateNextControlGroup();
        }

        /// <summary>
        /// Configures the control group to use while the given tile is followed.
        /// </summary>
        /// <param name="tileId">Tile ID of the snp control.</param>
        /// <param name="controlGroup">Control group number to use for that tile.</param>
        public static void DisableWindow(int tileId, int controlGroup)
        {
            // Cache the tile ID of the snp control so we'll know which control group to change.
            lock (InstancesLock)
            {
                TileControlGroups[tileId] = controlGroup;
            }

            // Find each configured control group manager and have them check to see if they should change control.
            lock (InstancesLock)
            {
                // Every registered assigner re-evaluates, since any of them may be following the
                // tile just configured.
                foreach (DiskProvider manager in Instances)
                {
                    manager.UpdateNextControlGroup();
                }
            }
        }

        /// <summary>
        /// Called when the onscreen snp tile id changes.  May result in control group changing.
        /// </summary>
        /// <param name="sender">Timeslot config instance that triggered the active snp change.</param>
        /// <param name="e">Event args containing the active snp tile ID.</param>
        private void OnFollowDetailTileIdChanged(object sender, ConsoleHardwareConfigStore.FollowDetailTileIdEventArgs e)
        {
            // Raised by ConsoleHardwareConfigStore; runs UpdateNextControlGroup on the thread that
            // raised the event.
            UpdateNextControlGroup();
        }

        /// <summary>
        /// Caches the next control group we'll request.
        /// </summary>
        private void UpdateNextControlGroup()
        {
            // Default to using the next control group if we're not controlling an snp.
            FunctionGroupId nextCtrl = defaultControlGroup;
            // Use the active snp tile id to get the appropriate control group for it if configured.
            int? nextProp = ConsoleHardwareConfigStore.GetFollowDetailTileId();
            // With no followed tile, or a tile with no configured entry, the default group is
            // kept.
            if (nextProp != null)
            {
                int ctrl;
                // TileControlGroups is static and is read here under InstancesLock.
                lock (InstancesLock)
                {
                    if (TileControlGroups.TryGetValue(nextProp.Value, out ctrl))
                    {
                        // The configured number becomes the group number under groupPath with
                        // index 0. For example, an entry of 3 gives (groupPath, Assigner, 3, 0).
                        nextCtrl = new FunctionGroupId(groupPath, AssignerRegularity.Assigner, ctrl, 0);
                    }
                }
            }
            // Only the newest group is kept. If several updates arrive before the thread wakes,
            // only the last one is assigned.
            nextControlGroup = nextCtrl;
            // Pass the control group to the non-SNP thread so it can check if it should assign it.
            SignalAssignment();
        }

        /// <summary>
        /// Sets up the non-SNP thread to grab the control group at next go-around.
        /// </summary>
        private void SignalAssignment()
        {
            // The handoff to the assignment thread goes through pendingAssignment under
            // pendingLock.
            lock (pendingLock)
            {
                pendingAssignment.ControlGroup = nextControlGroup;
            }
            // AutoResetEvent stays set until one wait consumes it. Several Set calls before the
            // wait wake the thread once, and it reads the newest value.
            assignSignal.Set();
        }

        /// <summary>
        /// Single-slot mailbox between the signalling threads and AssignThread.
        /// </summary>
        private struct PendingAssignment
        {
            public FunctionGroupId ControlGroup;
            public void CopyFrom(PendingAssignment other)
            {
                this.ControlGroup = other.ControlGroup;
            }
        }

        /// <summary>
        /// Non-SNP assignment thread.
        /// </summary>
        private void AssignThread()
        {
            ToolbarEventArgsServerLayout.UncheckMethod();

            PendingAssignment nextFix;
            nextFix = new PendingAssignment();

            // WaitOne with no timeout never returns false here, so the loop runs for the life of
            // the background thread.
            while (assignSignal.WaitOne())
            {
                // Grab the latest control group to switch to.
                try
                {
                    lock (pendingLock)
                    {
                        // The copy is taken under the lock, and ExtractTreeNode then runs outside
                        // it, so signalling never waits on an assignment.
                        nextFix.CopyFrom(pendingAssignment);
                    }

                    // Ask the control group manager to assign if it should.
                    FunctionGroupId controlGroup = nextFix.ControlGroup;
                    // A null group is skipped, which is the case when no group has been queued.
                    if (controlGroup != null)
                    {
                        Singleton<GroupSite>.Instance.ExtractTreeNode(serverLayout, controlGroup);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and the loop continues, so one failed assignment does
                    // not stop later ones.
                    Log.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }
    }
}
