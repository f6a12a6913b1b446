/*
 * Implements one numbered talkback group as a processing block. It holds a name, an assigned-paths
 * display and an enabled switch. A lock-guarded set of TemplateInfo members tracks who is in the
 * group: adding members refreshes the path display and makes the switch usable, and removing the
 * last member forces the switch off and invalid. Every instance joins a static list, so
 * RegisterPackage can check other enabled groups when routing is turned off. This keeps a member
 * that is shared with another enabled group routed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.Stereo;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ObjectTypes;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AutomationServer.InternalObjectTypes;
using PRIRORA.BulkIOComponents.GenericControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.MutableObjects;
using PRIRORA.Severity;
using PRIRORA.RalneRenLib;
using PRIRORA.UtilsLib;


namespace AudioServer
{
    class NodeAttribute : ProcessingBlock
    {
        #region private static readonly SeverityTraceSource _Category = new SeverityTraceSource("TalkbackGroupProcessingBlock", SourceLevels.Warning);
        private static readonly SeverityTraceSource Category = new SeverityTraceSource("TalkbackGroupProcessingBlock", SourceLevels.Warning);
        #endregion
        #region private static readonly List<TalkbackGroup> TalkbackGroups = new List<TalkbackGroup>();
        /// <summary>
        /// Each constructed group adds itself here; RegisterPackage scans it for other enabled
        /// groups that share a member.
        /// </summary>
        private static readonly List<NodeAttribute> parentColor = new List<NodeAttribute>();
        #endregion

        /// <summary>
        /// This property tells us whether this group is currently enabled for use.
        /// </summary>
        private bool RebuildDockingPane
        {
            get
            {
                // The enabled switch's current boolean; other groups query it in RegisterPackage.
                return rootContainer.CurrentBoolValue.BoolValue;
            }
        }

        private const AssignerRegularity nameList = AssignerRegularity.TalkbackGroup;
        /// <summary>
        /// The group number, used in trace messages.
        /// </summary>
        private readonly int containerEnabled;


        #region public NodeAttribute(int queryHeader)
        public NodeAttribute(int queryHeader)
            : base(AssignerRegularity.TalkbackGroup, queryHeader, AutoSection.talkbackGroupProcessingBlock, LedColourType.Orange, true)
        {
            containerEnabled = queryHeader;
            StoreFunction(new ContextEventArgs(this.CreateFunctionName("Name"), AssignerRegularity.TalkbackGroup, queryHeader, 0));
            StoreAssignerFunction(rootNode = new NetworkProvider(this.CreateFunctionName("AssignedPaths"), AssignerRegularity.TalkbackGroup, queryHeader, 0)
            );
            StoreFunction(rootContainer = new FormQueue(this.CreateFunctionName("IsEnabled"), AssignerRegularity.TalkbackGroup, queryHeader, 0, this));
            // The switch starts invalid because the group has no members yet; SearchPage makes it
            // valid once one is added.
            rootContainer.GenericAssignerFunction.SetValidity(false);
            new LatchToMomentarySwitch(rootContainer.GenericAssignerFunction.Id, "Momentary.TalkbackGroupIn");
            parentColor.Add(this);
        }

        private readonly FormQueue rootContainer;
        private readonly NetworkProvider rootNode;

        private readonly HashSet<TemplateInfo> handlerInitialized = new HashSet<TemplateInfo>();

        // Lock this object for access to handlerInitialized.
        private readonly object reasonDisposed = new object();

        /// <summary>
        /// A copy made under the lock, so callers iterate without holding it; RegisterPackage also
        /// reads other groups' members through it.
        /// </summary>
        private HashSet<TemplateInfo> JoinTextFile
        {
            get
            {
                lock (reasonDisposed)
                {
                    return new HashSet<TemplateInfo>(this.handlerInitialized);
                }
            }
        }

        #endregion



        #region public bool SearchAssigner(Assigner Assigner)
        /// <summary>
        /// Add this assigner to this talkback group.
        /// </summary>

        public bool SearchPage(TemplateInfo queryHeader)
        {
            bool success;
            lock (reasonDisposed)
            {
// ReSharper disable PossiblyMistakenUseOfParamsMethod
                Category.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Assigning {0} to talkback group {1}.", queryHeader.CloseToolbar, containerEnabled);
// ReSharper restore PossiblyMistakenUseOfParamsMethod

                success = handlerInitialized.Add(queryHeader);
            }

            // Only a real addition, not a duplicate, refreshes the displayed path list and makes
            // the enabled switch usable.
            if (success)
            {
                this.ChangePane();
                rootContainer.GenericAssignerFunction.SetValidity(true);
            }

            return success;
        }
        #endregion

        #region public bool GenerateTemplate(Assigner Assigner)
        /// <summary>
        /// Remove this assigner from this talkback group.
        /// </summary>

        public bool GenerateTemplate(TemplateInfo queryHeader)
        {
            bool success;
            lock (reasonDisposed)
            {
// ReSharper disable PossiblyMistakenUseOfParamsMethod
                Category.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "Deassigning {0} from talkback group {1}.", queryHeader.CloseToolbar, containerEnabled);
// ReSharper restore PossiblyMistakenUseOfParamsMethod

                success = handlerInitialized.Remove(queryHeader);
            }

            // ChangePane runs only if something was removed, because && short-circuits. Example:
            // removing the only member leaves a count of 0, so the switch is set to false and made
            // invalid.
            if (success && this.ChangePane() == 0)
            {
                rootContainer.SetValue(BoolValueEventArgs.False, false, FunctionNewValueOrigin.OutsideGenerics);
                rootContainer.GenericAssignerFunction.SetValidity(false);
            }

            return success;
        }
        #endregion

        /// <summary>
        /// Rebuilds the assigned-path display from the current members and returns how many were
        /// sent. The list is built under the lock but sent outside it. With no members, paths stays
        /// null, AddProcess shows the empty list and 0 is returned.
        /// </summary>
        private int ChangePane()
        {
            PathListValueEventArgs paths = null;
            lock (reasonDisposed)
            {
                if (handlerInitialized.Count > 0)
                {
                    var result = new List<PathListValueEventArgs.PathId>(handlerInitialized.Count);
                    foreach (var queryHeader in handlerInitialized)
                    {
                        var id = queryHeader.CloseToolbar;
                        // Each member contributes its id's regularity and regular number.
                        result.Add(new PathListValueEventArgs.PathId(id.Regularity, id.Regular));
                    }
                    paths = new PathListValueEventArgs(result);
                }
            }
            rootNode.AddProcess(paths);

            return paths?.PathIds.Count ?? 0;
        }

        #region public void Reset ()
        /// <summary>
        /// Resets the enabled functions in the group.
        /// </summary>
        public void RegisterPackage(bool queryHeader)
        {
            // Make a copy so that if a routing process is long the mTalkbackGroups can not be changed while
            // we are iterating over it.
            foreach (var handler in JoinTextFile)
            {
                // Example: group 1 is being disabled with members A and B, and enabled group 2
                // also holds A. A is skipped and only B gets ProcessNode(false). When enabling,
                // every member is processed.
                bool isRouted = true;

                // Only send routing commands for this assigner if no group that is already enabled contains it.
                if (!queryHeader)
                    foreach (var item in parentColor)
                        if
// ReSharper disable once PossibleUnintendedReferenceComparison
                        (item != this &&
// ReSharper disable once ConvertIfStatementToReturnStatement
                         item.RebuildDockingPane &&
                         item.JoinTextFile.Contains(handler))
                            isRouted = false;

                if (isRouted)
                    handler.ProcessNode(queryHeader);
            }
        }
        #endregion
    }

}
