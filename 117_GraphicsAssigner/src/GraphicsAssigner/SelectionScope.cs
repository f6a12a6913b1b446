/*
 * Keeps, for each control group, a following function group. It is chosen from the console's
 * current follow-detail tile and a shared map from tile ids to screens, with a default group as
 * fallback. A change to that choice can come from the constructor, a model change or a new tile
 * registration. Each one stores the target in a pending request and signals a background thread.
 * The thread copies the latest pending target under a lock and passes it, with the control group,
 * to PackageQueue.DeleteCommand, so a burst of changes collapses into fewer calls carrying the
 * newest target.
 */
namespace GraphicsAssigner
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using AssignerGroups;
    using PRIRORA.AssignerLib.FunctionViewer;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
    using PRIRORA.RalneRen.SettingsViewer;
    using PRIRORA.UtilsLib;

    public class SelectionScope
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("StripEncoderLabelGroupAssigner", true);
        /// <summary>
        /// Every constructed scope, so that a new tile registration can refresh all of them.
        /// </summary>
        private static readonly List<SelectionScope> instances = new List<SelectionScope>();
        private static readonly object instancesLock = new object();
        /// <summary>
        /// Maps tile id to screen number and is read in UpdateFollowingContainer under
        /// instancesLock.
        /// </summary>
        private static readonly Dictionary<int, int> tileScreens = new Dictionary<int, int>();

        private readonly AspectToken controlGroup;
        private FunctionGroupId followingContainerId;
        private readonly string functionGroupName;
        private readonly FunctionGroupId defaultContainerId;
        private readonly object requestLock = new object();
        private AssignRequest pendingRequest;
        private readonly AutoResetEvent requestEvent = new AutoResetEvent(false);

        public SelectionScope(ControlGroupId controlGroupId, string functionGroupName, FunctionGroupId defaultContainerId)
        {
            this.controlGroup = Singleton<PackageQueue>.Instance.OpenVector(controlGroupId);
            // An unknown control group is logged and throws ArgumentException before the thread
            // starts or the scope is registered.
            if (this.controlGroup == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Cannot find control group {0}", controlGroupId);
                throw new ArgumentException("StripEncoderLabelGroupAssigner: Cannot find control group " + controlGroupId);
            }
            this.functionGroupName = functionGroupName;
            this.defaultContainerId = defaultContainerId;
            // The worker is a background thread, so it does not keep the process alive.
            Thread saveQueue = new Thread(this.AssignThread) { IsBackground = true, Name = string.Format("StripEncoderLabelGroupAssigner {0} Assign Thread", controlGroupId) };
            Utils.CommandTableAspectToken.ExitXmlFile(saveQueue);
            saveQueue.Start();

            SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.ValueChanged += this.OnCurrentModelChanged;

            lock (instancesLock)
            {
                instances.Add(this);
            }
            this.UpdateFollowingContainer();
        }

        public static void SaveStub(int tileId, int screen)
        {
            // A tileId already in the map makes Dictionary.Add throw ArgumentException, and then
            // no scope is refreshed.
            tileScreens.Add(tileId, screen);
            lock (instancesLock)
            {
                foreach (SelectionScope selectionScope in instances)
                {
                    selectionScope.UpdateFollowingContainer();
                }
            }
        }

        private void OnCurrentModelChanged(object sender, EventArgs e)
        {
            this.UpdateFollowingContainer();
        }

        /// <summary>
        /// Picks the target container and queues it. With tile 3 registered to screen 2 and
        /// follow-detail tile 3, the target is (functionGroupName, Screen, 2). With tile 4
        /// unregistered, or with no follow-detail tile, defaultContainerId is used.
        /// </summary>
        private void UpdateFollowingContainer()
        {
            FunctionGroupId newFollowingContainerId = this.defaultContainerId;
            int? consoleId = ConsoleHardwareConfigStore.GetCurrentFollowDetailTileId();
            if (consoleId.HasValue)
            {
                int newLabelContainerId;
                // Monitor locks are re-entrant, so this does not block when called from SaveStub,
                // which already holds instancesLock.
                lock (instancesLock)
                {
                    if (tileScreens.TryGetValue(consoleId.Value, out newLabelContainerId))
                    {
                        newFollowingContainerId = new FunctionGroupId(
                            this.functionGroupName,
                            AssignerRegularity.Screen,
                            newLabelContainerId);
                    }
                }
            }
            this.followingContainerId = newFollowingContainerId;

            this.RequestAssign();
        }

        private void RequestAssign()
        {
            lock (this.requestLock)
            {
                // pendingRequest is a struct field, so this assigns in place. The AutoResetEvent
                // stays set until one wait consumes it, so several calls before the thread wakes
                // lead to a single pass that reads the last value.
                this.pendingRequest.ContainerId = this.followingContainerId;
            }
            this.requestEvent.Set();
        }

        private void AssignThread()
        {
            Utils.CommandTableAspectToken.ExitXmlFile();
            AssignRequest newSettings = new AssignRequest();
            // WaitOne without a timeout only returns true, so the loop runs for the thread's
            // lifetime.
            while (this.requestEvent.WaitOne())
            {
                try
                {
                    lock (this.requestLock)
                    {
                        newSettings.CopyFrom(this.pendingRequest);
                    }

                    FunctionGroupId followingContainerId = newSettings.ContainerId;
                    if (followingContainerId != null)
                    {
                        Singleton<PackageQueue>.Instance.DeleteCommand(this.controlGroup, followingContainerId);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged by message, so one failed call does not end the loop.
                    trace.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }

        private struct AssignRequest
        {
            public FunctionGroupId ContainerId;

            public void CopyFrom(AssignRequest other)
            {
                this.ContainerId = other.ContainerId;
            }
        }
    }
}
