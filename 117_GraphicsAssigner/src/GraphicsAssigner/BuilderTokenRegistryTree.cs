namespace GraphicsAssigner
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;

    using AssignerGroups;

    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
    using PRIRORA.UtilsLib;

    using Utils;

    /// <summary>
    /// The listen footswitch default assigner.
    /// </summary>
    public class BuilderTokenRegistryTree
    {
        /// <summary>
        /// The _control group.
        /// </summary>
        private readonly RegistryTree controlGroup;

        /// <summary>
        /// The _active function id.
        /// </summary>
        private FunctionGroupId activeFunctionId;

        /// <summary>
        /// The _name.
        /// </summary>
        private readonly string name;

        /// <summary>
        /// The _default function id.
        /// </summary>
        private readonly FunctionGroupId defaultFunctionId;

        /// <summary>
        /// The _function.
        /// </summary>
        private Function pendingFunction;

        /// <summary>
        /// The _lock object.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// The _assignment event.
        /// </summary>
        private readonly AutoResetEvent assignmentEvent = new AutoResetEvent(false);

        /// <summary>
        /// Initializes a new instance of the <see cref="BuilderTokenRegistryTree"/> class.
        /// </summary>
        /// <param name="controlGroupId">
        /// The control group id.
        /// </param>
        /// <param name="name">
        /// The name.
        /// </param>
        /// <param name="defaultFunctionId">
        /// The default function id.
        /// </param>
        public BuilderTokenRegistryTree(ControlGroupId controlGroupId, string name, FunctionGroupId defaultFunctionId)
        {
            // Fails fast: without its control group this assigner cannot route anything.
            this.controlGroup = Singleton<MenuService>.Instance.SelectDirectoryAndTestStream(controlGroupId);

            if (this.controlGroup == null)
            {
                trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Cannot find control group {0}",
                    controlGroupId);

                throw new ArgumentException("StripEncoderLabelGroupAssigner: Cannot find control group " + controlGroupId);
            }

            this.name = name;
            this.defaultFunctionId = defaultFunctionId;
            // Background thread, so it never keeps the process alive; it runs for the life of the
            // process.
            var assignThread = new Thread(this.AssignThreadFunction) { IsBackground = true, Name = string.Format("StripEncoderLabelGroupAssigner {0} Assign Thread", controlGroupId) };
            StoreEventArgsStubLoader.QuoteOptions(assignThread);
            // Started before UpdateFunctionId signals the event, so the first assignment is picked
            // up.
            assignThread.Start();

            ConsoleHardwareConfigStore.FollowDetailTileIdChanged +=
                this.HandleFollowDetailTileIdChanged;

            lock (displayTileLock)
            {
                // Registered so SortForm can re-evaluate every instance when the display map
                // changes.
                listeners.Add(this);
            }

            // Applies the default or follow-detail function immediately after construction.
            this.UpdateFunctionId();
        }

        /// <summary>
        /// The _trace.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("StripEncoderLabelGroupAssigner");

        /// <summary>
        /// The s listeners.
        /// </summary>
        private static readonly List<BuilderTokenRegistryTree> listeners = new List<BuilderTokenRegistryTree>();

        /// <summary>
        /// The s display tile lock.
        /// </summary>
        private static readonly object displayTileLock = new object();

        /// <summary>
        /// The _display tile matrix.
        /// </summary>
        private static readonly Dictionary<int, int> displayTileMatrix = new Dictionary<int, int>();

        /// <summary>
        /// The set destination control id display id.
        /// </summary>
        /// <param name="displayId">
        /// The display id.
        /// </param>
        /// <param name="destinationControlId">
        /// The destination control id.
        /// </param>
        public static void SortForm(int displayId, int destinationControlId)
        {
            lock (displayTileLock)
            {
                // Written under the same lock that UpdateFunctionId reads under; a repeated
                // display id replaces its mapping.
                displayTileMatrix[displayId] = destinationControlId;

                // Every instance is re-evaluated, since any of them may follow the newly mapped
                // tile.
                foreach (BuilderTokenRegistryTree instance in listeners)
                {
                    instance.UpdateFunctionId();
                }
            }
        }

        /// <summary>
        /// The handle.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="details">
        /// The details.
        /// </param>
        private void HandleFollowDetailTileIdChanged(
            object sender,
            ConsoleHardwareConfigStore.FollowDetailTileIdEventArgs details)
        {
            this.UpdateFunctionId();
        }

        /// <summary>
        /// The update function id.
        /// </summary>
        private void UpdateFunctionId()
        {
            // Falls back to the default function when no follow-detail tile is set or the tile has
            // no mapped control.
            FunctionGroupId tmp = this.defaultFunctionId;

            int? curTile = ConsoleHardwareConfigStore.GetFollowDetailTileId();

            if (curTile.HasValue)
            {
                int destinationControlId;

                lock (displayTileLock)
                {
                    if (displayTileMatrix.TryGetValue(curTile.Value, out destinationControlId))
                    {
                        // Example: follow-detail tile 3 mapped to control 12 gives a Selector
                        // function group with this name and regular 12.
                        tmp = new FunctionGroupId(
                            this.name,
                            AssignerRegularity.Selector,
                            destinationControlId);
                    }
                }
            }

            this.activeFunctionId = tmp;
            this.RaiseFunctionChanged();
        }

        /// <summary>
        /// The raise function changed.
        /// </summary>
        private void RaiseFunctionChanged()
        {
            // Only the latest request is kept; several quick changes collapse into one assignment.
            lock (this.lockObject)
            {
                this.pendingFunction.ActiveFunctionId = this.activeFunctionId;
            }

            // AutoResetEvent wakes the worker once even if set many times before it runs.
            this.assignmentEvent.Set();
        }

        /// <summary>
        /// The assign thread function.
        /// </summary>
        private void AssignThreadFunction()
        {
            StoreEventArgsStubLoader.QuoteOptions();
            Function function = new Function();

            // WaitOne with no timeout returns true, so the loop runs until the process ends.
            while (this.assignmentEvent.WaitOne())
            {
                try
                {
                    lock (this.lockObject)
                    {
                        // Copy under the lock, then navigate outside it so slow navigation does
                        // not block new requests.
                        function.Copy(this.pendingFunction);
                    }

                    var context = function.ActiveFunctionId;

                    if (context != null)
                    {
                        Singleton<MenuService>.Instance.NavigateDomainAndTestStream(this.controlGroup, context);
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged and the loop continues so one failed assignment does not
                    // stop later ones.
                    trace.TraceEvent(TraceEventType.Error, 0, e.Message);
                }
            }
        }

        /// <summary>
        /// The function.
        /// </summary>
        private struct Function
        {
            /// <summary>
            /// The _active function id.
            /// </summary>
            public FunctionGroupId ActiveFunctionId;

            /// <summary>
            /// The copy.
            /// </summary>
            /// <param name="function">
            /// The function.
            /// </param>
            public void Copy(Function function)
            {
                this.ActiveFunctionId = function.ActiveFunctionId;
            }
        }
    }
}
