/*
 * Decides whether a processing block's record return is active and shows the result on a read-only
 * LED. Two lock functions force rehearsal or live. Otherwise a follow-group switch selects
 * following nothing (0), the global rehearse mode (-1) or one of groups 1 to 8, and the class
 * listens for changes to the matching global and group modes. A static per-group cache of three
 * legends of growing length is rebuilt when a group's name changes and pushed through a static
 * event to each instance's switch. State changes end in UpdateState, which rebuilds the owner and
 * then refreshes the LED.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.DisplayUtils;
#endregion

namespace AudioServer
{
    internal class ConfigResolver : TeltanexHelper
    {
        #region Fields
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("RecordReturnSection");

        private static readonly string[] PreTrimSoloLegends = new[] { "Sol", "Solo Rec", "Pre Trim Solo Record Return" };
        /// <summary>
        /// Holds the switch for each follow group, keyed 1 to 8, so a legends change for one group
        /// reaches only that group's switch. No other keys are ever added.
        /// </summary>
        private readonly Dictionary<int, AssignerFunction> followGroupSwitchFunctions = new Dictionary<int, AssignerFunction>();
        private readonly PluginDictionary preTrimSoloFunction;
        private static readonly string[] RecordReturnLegends = new[] { "Rec", "Record Return", "Record Return Active" };
        private readonly ComponentDictionary lockToRehearsalFunction;
        private readonly PaneTable lockToLiveFunction;
        private readonly ReadonlyLedAssignerFunction recordReturnActiveFunction;
        private static readonly string[] FollowGlobalLegends = new[] { "FlGl", "Fl Global", "Follow Global" };
        private static readonly string[] FollowLocalLegends = new[] { "FlLc", "Fl Local", "Follow Local" };
        private static readonly string[] FollowGroupLegendFormats = new[] { "Fl{0}", "Follow{0}", "Follow Group {0}" };
        /// <summary>
        /// Keyed by group number 1 to 8 and read or written only under LegendsCacheLock, because
        /// the name-change handler rewrites entries while constructors and instance handlers read
        /// them.
        /// </summary>
        private static readonly Dictionary<int, string[]> FollowGroupLegendsCache;
        private readonly TreeNodeTree followGroupFunction;
        private readonly QueueLoader owner;
        private static readonly object LegendsCacheLock = new object();
        /// <summary>
        /// Starting selection for the follow-group function and the fallback for FollowGroup. It is
        /// -1 (follow global) for the live family and 0 (follow nothing) for broadcast, and it
        /// stays 0 when neither option is set.
        /// </summary>
        private readonly int defaultFollowGroup;
        #endregion

        #region Static instance constructor
        /// <summary>
        /// Runs once before any instance exists, so constructors always find legends for all eight
        /// groups. A missing name function is only logged, and that group keeps its number-only
        /// legends.
        /// </summary>
        static ConfigResolver()
        {
            lock (LegendsCacheLock)
            {
                FollowGroupLegendsCache = new Dictionary<int, string[]>();

                for (var groupNumber = 1; groupNumber <= 8; groupNumber++)
                {
                    FollowGroupLegendsCache[groupNumber] = CreateFollowGroupLegends(groupNumber);
                    var groupNameFunction = TempestCentreSection.EarlyAccess.IncreaseProject(groupNumber);
                    if (groupNameFunction != null)
                    {
                        groupNameFunction.activePath += GroupRehearseModeNameFunctionChangedEventHandler;
                    }
                    else
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, $"Failed to find 'Group{groupNumber}RehearseModeName' function.");
                    }
                } // for groupNumber
            }
        }
        #endregion

        #region Public constructor

        public ConfigResolver(QueueLoader owner)
        {
            var processingBlock = owner.EnableDockingPane;
            var regularity = processingBlock.Regularity;
            var regular = processingBlock.Regular;

            this.owner = owner;

            if (Options.Options.IsLiveFamily)
            {
                defaultFollowGroup = -1;
            }
            else if (Options.Options.IsBroadcastFamily)
            {
                defaultFollowGroup = 0;
            }

            // Every function that CleanComponent reads is created before
            // UpdateRecordReturnActiveLed runs at the end of this constructor.
            processingBlock.StoreFunction(lockToRehearsalFunction = new ComponentDictionary("LockToRehearsalInput", regularity, regular, 0, this), ColourConstants.GetRehearsalModeColour(0));
            processingBlock.StoreFunction(lockToLiveFunction = new PaneTable("LockToLiveInput", regularity, regular, 0, this), default(LedColourType));
            processingBlock.StoreAssignerFunction(recordReturnActiveFunction = new ReadonlyLedAssignerFunction("RecordReturnActive", regularity, regular, 0, LedStatus.On, RecordReturnLegends, default), ColourConstants.GetRehearsalModeColour(0));

            //Set up follow group rehearsal mode record return switch.
            processingBlock.StoreFunction(followGroupFunction = new TreeNodeTree("FollowGroupRehearseModeFunction", regularity, regular, 0, 8, defaultFollowGroup, this));

            // Value 0 of the follow-group function is labelled Follow Local and -1 Follow Global.
            // Values 1 to 8 are added in the loop below.
            new RealToSwitch("FollowGroupRehearseModeFunction", regularity, regular, 0, "FollowNothingFunction", FollowLocalLegends, 0);
            new RealToSwitch("FollowGroupRehearseModeFunction", regularity, regular, 0, "FollowGlobalModeFunction", FollowGlobalLegends, -1);

            //Listen for changes to the global rehearse mode.
            var globalRehearseModeFunction = TempestCentreSection.EarlyAccess.CopyCondition;
            if (globalRehearseModeFunction != null)
            {
                globalRehearseModeFunction.childFont += GlobalRehearseModeChanged;
            }
            else
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Failed to find GlobalRehearseModeFunction.");
            }

            // For each group, the loop subscribes to that group's mode changes and adds a switch
            // whose value is the group number. The switch uses the cached legends, so a group name
            // already applied by the static handler shows at once.
            for (var groupNumber = 1; groupNumber <= 8; groupNumber++)
            {
                //Listen for changes to the group rehearse mode.
                var groupRehearseModeFunction = TempestCentreSection.EarlyAccess.GetGroupRehearseModeFunction(groupNumber);
                if (groupRehearseModeFunction != null)
                {
                    groupRehearseModeFunction.GroupRehearseModeChanged += GroupRehearseModeChanged;
                }
                else
                {
                    Log.TraceEvent(TraceEventType.Error, 0, $"Failed to find Group{groupNumber}RecordReturnActiveFunction");
                }

                string[] legends;

                lock (LegendsCacheLock)
                {
                    legends = FollowGroupLegendsCache[groupNumber];
                }

                var followGroupSwitch = new RealToSwitch("FollowGroupRehearseModeFunction", regularity, regular, 0, $"FollowGroup{groupNumber}RehearseModeFunction", legends, groupNumber, default, default, 1e-07, ColourConstants.GetRehearsalModeColour(groupNumber), default, false);
                followGroupSwitchFunctions.Add(groupNumber, followGroupSwitch.SwitchFunction);
            } // for groupNumber


            // Subscribed only after the dictionary holds all eight switches, because the handler
            // looks its switch up by group number.
            FollowGroupLegendsChanged += FollowRehearseGroupSwitchLegendsCacheChangedEventHandler;

            processingBlock.StoreFunction(preTrimSoloFunction = new PluginDictionary("PreTrimSoloRecordReturn", regularity, regular, 0, this, PreTrimSoloLegends, default, default, false), ColourConstants.GetSoloModeColour(SoloMode.Pfl));
            new LatchToMomentarySwitch(preTrimSoloFunction.GenericAssignerFunction.Id, "MomentaryPreTrimSoloRecordReturn", true);

            // Sets the LED from the initial lock and follow state before any change event arrives.
            UpdateRecordReturnActiveLed();
        }
        #endregion

        #region Event declarations

        /// <summary>
        /// Static, so one name change reaches every instance. The only raiser passes a null sender
        /// and GroupNumberEventArgs.
        /// </summary>
        private static event EventHandler FollowGroupLegendsChanged;

        private static void OnFollowGroupLegendsChanged(int groupNumber)
        {
            FollowGroupLegendsChanged?.Invoke(default, new GroupNumberEventArgs(groupNumber));
        }
        #endregion

        #region Event handling

        /// <summary>
        /// Rebuilds the changed group's legends, stores them in the cache under the lock, and
        /// raises the static event only after releasing it. A sender of another type is logged and
        /// ignored.
        /// </summary>
        private static void GroupRehearseModeNameFunctionChangedEventHandler(object sender, EventArgs e)
        {
            if (!(sender is MemoryTable groupNameFunction))
            {
                Log.TraceEvent(TraceEventType.Error, 0, $"{nameof(GroupRehearseModeNameFunctionChangedEventHandler)} received from sender of type {sender.GetType()}, should be: GroupRehearsalModeNameFunction");
                return;
            }

            var groupNumber = groupNameFunction.GroupNumber;
            // When TestOptions is true the name is dropped, so the legends show only the group
            // number.
            var groupName = !groupNameFunction.TestOptions ? groupNameFunction.ConnectDatabase : default(string);

            var legends = CreateFollowGroupLegends(groupNameFunction.GroupNumber, groupName);
            lock (LegendsCacheLock)
            {
                FollowGroupLegendsCache[groupNumber] = legends;
            }

            OnFollowGroupLegendsChanged(groupNumber);
        }

        /// <summary>
        /// Copies the cached legends for the changed group onto this instance's switch. A group
        /// number outside 1 to 8 is not in followGroupSwitchFunctions, and the indexer throws.
        /// </summary>
        private void FollowRehearseGroupSwitchLegendsCacheChangedEventHandler(object sender, EventArgs e)
        {
            PriroraAssert.Assert(sender == default, "We expect the sender is null as from a static event handler.");

            if (!(e is GroupNumberEventArgs groupNumberArgs))
            {
                Log.TraceEvent(TraceEventType.Error, 0, $"{nameof(FollowRehearseGroupSwitchLegendsCacheChangedEventHandler)} received EventArgs of type {e.GetType()}, expected {"GroupNumberEventArgs"}.");
                return;
            }

            var groupNumber = groupNumberArgs.GroupNumber;
            string[] legends;
            lock (LegendsCacheLock)
            {
                legends = FollowGroupLegendsCache[groupNumber];
            }

            followGroupSwitchFunctions[groupNumber].ReplaceLegends(legends, true);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Example: group 3 named Drums gives Fl3, Follow3 and Follow Group 3 Drums. With a null
        /// name the last one is Follow Group 3. Only the longest legend carries the name.
        /// </summary>
        private static string[] CreateFollowGroupLegends(int groupNumber, string groupName = default)
        {
            var groupLabel = groupName != default ? groupNumber + " " + groupName : groupNumber.ToString();
            return new[]
            {
                string.Format(FollowGroupLegendFormats[0], groupNumber),
                string.Format(FollowGroupLegendFormats[1], groupNumber),
                string.Format(FollowGroupLegendFormats[2], groupLabel),
            };
        }

        /// <summary>
        /// Checks in priority order. Lock to rehearsal gives true and lock to live gives false.
        /// Otherwise following a group uses that group's rehearse mode, and following global uses
        /// the global mode. Following nothing, or a missing mode function, leaves the result false.
        /// </summary>
        public bool CleanComponent
        {
            get
            {
                var active = false;

                if (lockToRehearsalFunction.ExitFile || lockToLiveFunction.ExitFile)
                {
                    // The two locks are expected never to be set together, and BuildOutline and
                    // AddTextFile each clear the other lock to keep it so.
                    PriroraAssert.Assert(!lockToRehearsalFunction.ExitFile || !lockToLiveFunction.ExitFile);

                    active = lockToRehearsalFunction.ExitFile;
                }
                else if (FollowsGroup)
                {
                    //Record returns follow group rehearse mode.
                    var followGroup = FollowGroup;
                    var groupRehearseModeFunction = TempestCentreSection.EarlyAccess.GetGroupRehearseModeFunction(followGroup);
                    if (groupRehearseModeFunction != null)
                    {
                        active = groupRehearseModeFunction.GroupRehearseMode;
                    }
                    else
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, $"Set to follow group rehearsal Record Return mode, but there's no group mode function. Follow group selected was {followGroup}.");
                        PriroraAssert.Assert(false);
                    }
                }
                else if (FollowsGlobal)
                {
                    //Record returns follows global rehearsal mode.
                    var globalRehearseModeFunction = TempestCentreSection.EarlyAccess.CopyCondition;
                    if (globalRehearseModeFunction != null)
                    {
                        active = globalRehearseModeFunction.CloneBuilder;
                    }
                    else
                    {
                        Log.TraceEvent(TraceEventType.Error, 0, $"Set to follow global rehearsal Record Return mode, but there's no global rehearsal mode function. Follow group selected was {FollowGroup}.");
                        PriroraAssert.Assert(false);
                    }
                }

                return active;
            }
        }

        /// <summary>
        /// While followGroupFunction is unassigned, these fall back to defaultFollowGroup and to
        /// following neither a group nor global.
        /// </summary>
        private int FollowGroup => followGroupFunction?.CurrentIntValue ?? defaultFollowGroup;

        private bool FollowsGroup => followGroupFunction?.ShowIcon ?? false;

        private bool FollowsGlobal => followGroupFunction?.CloseImage ?? false;

        private void UpdateRecordReturnActiveLed()
        {
            recordReturnActiveFunction.SendToDisplays(CleanComponent ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }
        #endregion

        #region TeltanexHelper Members

        /// <summary>
        /// The owner is rebuilt before the LED is refreshed. BuildOutline, AddTextFile, ExitAspect
        /// and both rehearse-mode handlers all end here.
        /// </summary>
        private void UpdateState()
        {
            owner.BatchBuildVector();
            UpdateRecordReturnActiveLed();
        }

        /// <summary>
        /// When lock to rehearsal is set, this clears lock to live so the two stay exclusive and
        /// gives the LED the group 0 rehearsal colour. Otherwise the LED takes the colour of the
        /// current follow value (0, -1 or 1 to 8).
        /// </summary>
        public void BuildOutline()
        {
            if (lockToRehearsalFunction.ExitFile)
            {
                lockToLiveFunction.SetValue(BoolValueEventArgs.False, false, default);
                recordReturnActiveFunction.SetBaseColour(ColourConstants.GetRehearsalModeColour(0), true);
            }
            else
            {
                recordReturnActiveFunction.SetBaseColour(ColourConstants.GetRehearsalModeColour(followGroupFunction.CurrentIntValue), true);
            }
            UpdateState();
        }

        /// <summary>
        /// Does the same as BuildOutline for lock to live: it clears lock to rehearsal when lock to
        /// live is set and leaves the LED colour unchanged.
        /// </summary>
        public void AddTextFile()
        {
            if (lockToLiveFunction.ExitFile)
            {
                lockToRehearsalFunction.SetValue(BoolValueEventArgs.False, false, default);
            }

            UpdateState();
        }

        /// <summary>
        /// A global change can alter CleanComponent only when no lock is set and the follow-group
        /// function reports following global, so other cases skip the update.
        /// </summary>
        private void GlobalRehearseModeChanged(object sender, EventArgs e)
        {
            if (!lockToRehearsalFunction.ExitFile && !lockToLiveFunction.ExitFile && followGroupFunction.CloseImage)
            {
                UpdateState();
            }
        }

        /// <summary>
        /// A group change triggers an update only when no lock is set and the group's number equals
        /// the current follow value, for example group 3 changing while the switch is at 3.
        /// </summary>
        private void GroupRehearseModeChanged(object sender, EventArgs e)
        {
            if (sender is IProvidesGroupRehearseMode groupRehearseMode)
            {
                if (!lockToRehearsalFunction.ExitFile && !lockToLiveFunction.ExitFile && groupRehearseMode.GroupRehearseNumber == followGroupFunction.CurrentIntValue)
                {
                    UpdateState();
                }
            }
            else
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Group rehearse mode object is invalid.");
            }
        }

        /// <summary>
        /// The LED takes the colour for nameToken unless lock to rehearsal is set, in which case
        /// the group 0 rehearsal colour is kept.
        /// </summary>
        public void ExitAspect(int nameToken)
        {
            if (lockToRehearsalFunction.ExitFile)
            {
                recordReturnActiveFunction.SetBaseColour(ColourConstants.GetRehearsalModeColour(0), true);
            }
            else
            {
                recordReturnActiveFunction.SetBaseColour(ColourConstants.GetRehearsalModeColour(nameToken), true);
            }

            UpdateState();
        }
        #endregion

        #region TeltanexHelper

        int? TeltanexHelper.QuoteConfig()
        {
            return owner.DisposeReference();
        }

        bool TeltanexHelper.OrderDeployment(AssignerRegularity nameToken, int reasonCount)
        {
            return owner.LoadTeltanex.FeedsSoloBus(nameToken, reasonCount);
        }

        FormatComponent TeltanexHelper.CleanEditor => owner.EnableDockingPane.FormatComponent;

        public void AllocateBuilder()
        {
            preTrimSoloFunction.NavigateActivator();
        }

        /// <summary>
        /// Always returns null, so this section supplies no panner gains.
        /// </summary>
        IPannerGains TeltanexHelper.NavigateMemory()
        {
            return default;
        }
        #endregion

        #region Nested types

        /// <summary>
        /// Carries the group number from the static legends event to each instance's handler.
        /// </summary>
        private class GroupNumberEventArgs : EventArgs
        {
            private readonly int groupNumber;

            public GroupNumberEventArgs(int groupNumber)
            {
                this.groupNumber = groupNumber;
            }

            public int GroupNumber => groupNumber;
        }
        #endregion
    }
}
