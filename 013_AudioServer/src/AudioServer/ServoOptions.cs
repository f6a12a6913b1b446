/*
 * Defines the boolean and format functions behind master/slave group servo and auto-null, format
 * selection, and group rehearse mode. BookmarkOptions and ConditionList follow one pattern. Each
 * remembers every RealVcaMasterSlaveGenericGrouping registered with it, applies its current value
 * at registration, and reapplies it to all of them whenever the value actually changes.
 * TemplateEditor validates format requests against AudioUtils.Format. ConditionConverter turns
 * option changes into a GroupRehearseModeChanged event for one numbered group.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.CentreSectionLib;
using PRIRORA.CmdInterpLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// Showfile-stored servo switch, default false, pushed to every registered master/slave
    /// grouping.
    /// </summary>
    internal class BookmarkOptions : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs wrapperID = BoolValueEventArgs.False;
        private readonly List<RealVcaMasterSlaveGenericGrouping> reasonInstance = new List<RealVcaMasterSlaveGenericGrouping>();
        /// <summary>
        /// Last applied value; UpdateHardware uses it to skip updates that change nothing.
        /// </summary>
        private bool currentSession;

        public BookmarkOptions(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap)
            : base(wrapperID)
        {
            currentSession = CurrentBoolValue.BoolValue;
            SetFunctions(new SwitchGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, new[] { "Srvo", "Servo", "Servo Mode" }, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.MasterSlaveGroupMasterSource),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Only a real change reaches the groupings, and it passes the default true as the second
        /// argument.
        /// </summary>
        protected override void UpdateHardware()
        {
            bool clientMask = CurrentBoolValue.BoolValue;

            if (clientMask != currentSession)
            {
                currentSession = clientMask;

                foreach (var function in reasonInstance)
                {
                    EditCommand(function);
                }
            }
        }

        /// <summary>
        /// Registration applies the current value with false as the second argument, unlike
        /// change-driven updates.
        /// </summary>
        public void UnregisterPartition(RealVcaMasterSlaveGenericGrouping queryHeader)
        {
            reasonInstance.Add(queryHeader);
            EditCommand(queryHeader, false);
        }

        /// <summary>
        /// Both the offset mode and the flag are forwarded unchanged to the grouping.
        /// </summary>
        private void EditCommand(RealVcaMasterSlaveGenericGrouping queryHeader, bool currentKeywords = true)
        {
            queryHeader.SetSlaveShowsMasterOffsetMode(CurrentBoolValue.BoolValue, currentKeywords);
        }
    }

    /// <summary>
    /// Showfile-stored auto-null switch, default false, copied into each registered grouping's
    /// AutoNullMasterAssignments.
    /// </summary>
    internal class ConditionList : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs wrapperID = BoolValueEventArgs.False;
        private readonly List<RealVcaMasterSlaveGenericGrouping> previousData = new List<RealVcaMasterSlaveGenericGrouping>();
        private bool currentSession;

        public ConditionList(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap) 
            : base(wrapperID)
        {
            currentSession = CurrentBoolValue.BoolValue;
            SetFunctions(new SwitchGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, new[] { "Null", "AutoNull", "Group Auto-Null" }, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.MasterSlaveGroupMasterSource),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Same change filter as BookmarkOptions: for example, false to true sets
        /// AutoNullMasterAssignments true on every registered grouping.
        /// </summary>
        protected override void UpdateHardware()
        {
            bool clientMask = CurrentBoolValue.BoolValue;

            if (clientMask != currentSession)
            {
                currentSession = clientMask;

                foreach (var function in previousData)
                {
                    SaveNode(function);
                }
            }
        }

        public void HideProject(RealVcaMasterSlaveGenericGrouping queryHeader)
        {
            previousData.Add(queryHeader);
            SaveNode(queryHeader);
        }

        /// <summary>
        /// Writes the current value, so registration and later changes behave the same.
        /// </summary>
        private void SaveNode(RealVcaMasterSlaveGenericGrouping queryHeader)
        {
            queryHeader.AutoNullMasterAssignments = CurrentBoolValue.BoolValue;
        }
    }

    /// <summary>
    /// Assigner that accepts format requests and turns them into format id values.
    /// </summary>
    internal class TemplateEditor : GenericAssignerFunction
    {
        private static readonly SeverityTraceSource parentReason = new SeverityTraceSource("FormatGenericAssignerFunction");
        private static readonly string[] childSession = { "Frmt", "Format" };

        public TemplateEditor(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, GenericFunction nodeLength)
            : base(queryHeader, currentKeywords, firstUserData, timerMap, DisplayAs.File, childSession, nodeLength, DisplayUnits.Fahrenheit) { }

        /// <summary>
        /// There are three outcomes: wrong input type gives null and is ignored, an unknown id
        /// echoes the request and is ignored, a known id yields a FormatIdValueEventArgs.
        /// </summary>
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal,
                                                      out bool ignoreAction)
        {
            ignoreAction = false;
            // Any input other than SetFormatValueEventArgs is rejected before the id is read.
            if (!(linkedRawInputVal is SetFormatValueEventArgs requestTime))
            {
                parentReason.TraceEvent(TraceEventType.Error, 0, "AssignerAction: linkedRawInputVal is not a SetFormatValueEventArgs");
                ignoreAction = true;
                return null;
            }

            parentReason.TraceEvent(TraceEventType.Verbose, 0,
                                  "AssignerAction: desiredFormat ID Value {0}", requestTime.FormatIdValue);

            // An id that FindById cannot resolve is refused, and the request is returned unchanged
            // with ignoreAction set.
            if (AudioUtils.Format.FindById(requestTime.FormatIdValue) == null)
            {
                parentReason.TraceEvent(TraceEventType.Error, 0,
                                      "AssignerAction: couldn't find format for ID {0}", requestTime.FormatIdValue);
                ignoreAction = true;
                return requestTime;
            }

            // Only the id is carried forward; the looked-up format object is not kept.
            return new FormatIdValueEventArgs(requestTime.FormatIdValue);
        }
    }

    /// <summary>
    /// Boolean option for one numbered group's rehearse mode, raising GroupRehearseModeChanged
    /// whenever the option changes.
    /// </summary>
    internal class ConditionConverter : BoolOptionFunction, IProvidesGroupRehearseMode
    {
        private static readonly SeverityTraceSource parentReason = new SeverityTraceSource("GroupRehearsalMode", SourceLevels.Information);
        private readonly int nextData;
        public event EventHandler GroupRehearseModeChanged;

        public ConditionConverter(int queryHeader, string currentKeywords, AssignerRegularity firstUserData, int timerMap, int nodeLength,
                                  string[] nextReason, BoolValueEventArgs parentQuery,
                                  GenericFunctionStorageClass previousOutput = GenericFunctionStorageClass.ConsoleStorage
            )
            : base(currentKeywords, firstUserData, timerMap, nodeLength, nextReason, parentQuery, previousOutput)
        {
            nextData = queryHeader;
            // Every OptionChanged is re-raised as GroupRehearseModeChanged with this as the
            // sender.
            OptionChanged += ShowDatabase;
        }

        private void ShowDatabase(object queryHeader, EventArgs currentKeywords)
        {
            SelectStream();
        }

        public FunctionId FunctionId => GenericAssignerFunction.Id;

        public int GroupRehearseNumber => nextData;

        public bool GroupRehearseMode
        {
            // Reads false while no current value exists; the setter maps true and false to the
            // shared BoolValueEventArgs.
            get => CurrentBoolValue?.BoolValue ?? false;
            set => SetValue(value ? BoolValueEventArgs.True : BoolValueEventArgs.False);
        }

        private void SelectStream()
        {
            GroupRehearseModeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The base update runs first, then an Information trace reports the mode as On or Off.
        /// </summary>
        protected override void UpdateHardware()
        {
            base.UpdateHardware();
            parentReason.TraceEvent(TraceEventType.Information, 0,
                                  $@"Group {GroupRehearseNumber} Rehearse Mode is turned {(GroupRehearseMode ? "On" : "Off")}");
        }
    }
}
