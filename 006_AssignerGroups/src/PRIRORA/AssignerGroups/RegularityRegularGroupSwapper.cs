/*
 * Creates a control, assigns it to the given function id, and swaps groups each time the control
 * reports a regularity and regular. For each distinct pair it builds a swapper once and caches it
 * under a lock. That swapper adds, for every parent group, the contained group built from the
 * matching name, the pair's regularity and regular, and the matching index. A missing or
 * unsupported value maps to NotSet, which fills every swap point with the blank group. An optional
 * callback runs after a new non-NotSet pair's swapper is built and before it swaps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// This is a convenience class for swapping groups defined by NetworkTypes.RegularityRegular events.
    /// </summary>
    public class RegularityRegularGroupSwapper
    {
        #region Private fields

        private static readonly SeverityTraceSource logger = new SeverityTraceSource("RegularityRegularGroupSwapper", SourceLevels.Warning);
        /// <summary>
        /// Shared by all instances and incremented atomically, so each created control gets a
        /// distinct index.
        /// </summary>
        private static int count;
        private readonly Action<RegularAndRegularity> preNewAssignmentCallback;
        /// <summary>
        /// One swapper per regularity/regular pair, created on first use and then reused; guarded
        /// by syncObj.
        /// </summary>
        private readonly Dictionary<RegularAndRegularity, FunctionGroupSwapper> swappers = new Dictionary<RegularAndRegularity, FunctionGroupSwapper>();
        private readonly IReadOnlyList<FunctionGroupId> parentGroupIds;
        private readonly IReadOnlyList<string> swapPoints;
        private readonly IReadOnlyList<string> containedGroupNames;
        /// <summary>
        /// May be null, in which case every contained index is 0.
        /// </summary>
        private readonly IReadOnlyList<int> containedGroupIndices;
        private readonly object syncObj = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// Single-group form: each argument is wrapped in a one-element array.
        /// </summary>
        public RegularityRegularGroupSwapper(NetworkFunctionId regularityRegularFunctionId, FunctionGroupId parentGroupId, string swapPoint, string containedGroupName, int containedGroupIndex = 0, Action<RegularAndRegularity> preNewAssignmentCallback = null)
            : this(regularityRegularFunctionId, new[] { parentGroupId }, new[] { swapPoint }, new[] { containedGroupName }, new[] { containedGroupIndex }, preNewAssignmentCallback)
        {
        }

        /// <summary>
        /// swapPoints, containedGroupNames and, if given, containedGroupIndices are indexed by
        /// parent group position, so each needs at least parentGroupIds.Count elements.
        /// </summary>
        public RegularityRegularGroupSwapper(FunctionId regularityRegularFunctionId, IReadOnlyList<FunctionGroupId> parentGroupIds, IReadOnlyList<string> swapPoints, IReadOnlyList<string> containedGroupNames, IReadOnlyList<int> containedGroupIndices = null, Action<RegularAndRegularity> preNewAssignmentCallback = null)
        {
            this.parentGroupIds = parentGroupIds;
            this.swapPoints = swapPoints;
            this.containedGroupNames = containedGroupNames;
            this.containedGroupIndices = containedGroupIndices;
            this.preNewAssignmentCallback = preNewAssignmentCallback;

            var newCount = Interlocked.Increment(ref count);
            // Example: the third swapper created gets index 3, with PerConsole regularity and
            // regular 0.
            var function = new DisplayIfValidEventAssignerControl("RegularityRegularSwapper." + regularityRegularFunctionId.Name, AssignerRegularity.PerConsole, 0, newCount);
            function.DisplayIfValidChanged += HandleRegularityRegularChanged;
            Assigner.TheAssigner.AssignById(function, regularityRegularFunctionId);
        }

        #endregion

        #region Private methods

        private void HandleRegularityRegularChanged(object sender, ValueEventArgs args)
        {
            var regularity = AssignerRegularity.NotSet;
            var regular = 0;

            // Null args keep NotSet and 0. Args of another type are logged as an error and also
            // map to NotSet.
            if (args != null)
            {
                var rre = args as RegularityRegularValueEventArgs;
                if (rre != null)
                {
                    regularity = rre.Regularity;
                    regular = rre.Regular;
                }
                else
                {
                    logger.TraceEvent(TraceEventType.Error, "HandleRegularityRegularChanged called with value of unsupported type {0}", args.GetType());
                }
            }

            var key = new RegularAndRegularity(regularity, regular);
            var changed = false;
            FunctionGroupSwapper swapper;
            // Lookup and creation happen under the lock, so two concurrent events for the same
            // pair can't both add it, which Dictionary.Add would reject.
            lock (syncObj)
            {
                if (!swappers.TryGetValue(key, out swapper))
                {
                    logger.TraceEvent(TraceEventType.Verbose, "Creating a FunctionGroupSwapper for {0} {1}", regularity, regular);
                    swapper = new FunctionGroupSwapper();
                    for (var i = 0; i < parentGroupIds.Count; ++i)
                    {
                        var parentGroupId = parentGroupIds[i];
                        var swapPoint = swapPoints[i];
                        FunctionGroupId containedGroupId;
                        // NotSet means no usable value, so each swap point gets the blank group
                        // instead.
                        if (regularity == AssignerRegularity.NotSet)
                        {
                            containedGroupId = FunctionGroup.BlankFunctionGroupId;
                        }
                        else
                        {
                            containedGroupId = new FunctionGroupId(containedGroupNames[i], regularity, regular, containedGroupIndices?[i] ?? 0);
                            // Set only when a new swapper holds real contained groups, so the
                            // callback skips NotSet keys and pairs already cached.
                            changed = true;
                        }
                        swapper.AddGroup(swapPoint, parentGroupId, containedGroupId);
                    }
                    swappers.Add(key, swapper);
                }
            }
            // The callback and the swap run outside the lock. The swap happens on every event,
            // including repeats of a cached pair.
            if (changed && preNewAssignmentCallback != null)
            {
                preNewAssignmentCallback(key);
            }

            logger.TraceEvent(TraceEventType.Information, "About to trigger swap with {0} {1}", regularity, regular);
            swapper.Swap();
        }

        #endregion
    }
}
