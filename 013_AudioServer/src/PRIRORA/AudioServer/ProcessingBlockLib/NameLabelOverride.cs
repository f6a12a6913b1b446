/*
 * Keeps copies of two lists of domain display names, one fed by the "Input A Route Channel Names"
 * assigner function and one by "Input B Route Channel Names", plus an A/B choice fed by
 * "SourceABSelect". The constructor subscribes an automatic assigner control to each of those
 * three functions. Each change handler updates its piece of state and then invokes the owner's
 * display callback. DeployCommand hands back a snapshot of whichever list the current
 * ChannelSource selects. Each list has its own lock, so a handler replacing a list and a reader
 * copying it do not interleave.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.ConsoleIO;

using PRIRORA.NetworkTypes;

using PRIRORA.Severity;

using PRIRORA.UtilsLib;

// ReSharper disable InconsistentlySynchronizedField

namespace PRIRORA.AudioServer.ProcessingBlockLib
{
    /// <summary>
    /// Helper class to encapsulate overriding a Name Block with values from a different path Name.
    /// </summary>
    internal class NameLabelOverride
    {
        /// <summary>
        /// Selects which list DeployCommand returns; the SourceABSelect handler changes it only
        /// when the incoming value differs.
        /// </summary>
        private ChannelSource channelSource;

        /// <summary>
        /// Owner's display refresh; when null, changes are still stored but nobody is notified.
        /// </summary>
        private readonly Action callUpdateDisplay;

        /// <summary>
        /// Names last received from Input A; guarded by readFloatsLock and replaced wholesale on
        /// each update.
        /// </summary>
        private readonly List<DomainDisplayNames> readFloats = new List<DomainDisplayNames>();
        private readonly object readFloatsLock = new object();
        /// <summary>
        /// Names last received from Input B; guarded by writeFloatsLock and replaced wholesale on
        /// each update.
        /// </summary>
        private readonly List<DomainDisplayNames> writeFloats = new List<DomainDisplayNames>();
        private readonly object writeFloatsLock = new object();

        public NameLabelOverride(Action callUpdateDisplay, AssignerRegularity regularity, int regular)
        {
            this.callUpdateDisplay = callUpdateDisplay;
            // All three subscriptions use the regularity and regular passed in by the owner.
            assignToFunction("SourceABSelect", regularity, regular, OnNameABSelectChangeHandler);
            assignToFunction("Input A Route Channel Names", regularity, regular, OnInputARouteNamesChangeHandler);
            assignToFunction("Input B Route Channel Names", regularity, regular, OnInputBRouteNamesChangeHandler);
        }

        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("InputRouteNamesObserver",
           SourceLevels.Information);

        /// <summary>
        /// Gets the selection between the A and B route name sources.
        /// </summary>
        public ChannelSource ChannelSource { get { return channelSource; } set { channelSource = value; } }

        private void updateFunctionDisplay()
        {
            if (callUpdateDisplay != null)
                callUpdateDisplay();
        }

        /// <summary>
        /// A new control is built for each function and not stored here; its DisplayChanged event
        /// is the only link back to the given handler.
        /// </summary>
        private static void assignToFunction(string functionName, AssignerRegularity regularity, int regular, EventHandler<ValueEventArgs> displayChangedHandler)
        {
            PriroraAssert.Assert(!string.IsNullOrEmpty(functionName));
            var activeControl = new AssignerLib.AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
            activeControl.DisplayChanged += displayChangedHandler;
            AssignerLib.Assigner.TheAssigner.AssignByName(activeControl, functionName, regularity, regular, 0, AssignerFunctionLocation.Here);
        }

        /// <summary>
        /// Returns a copy, so callers can read or keep it while handlers replace the live list. For
        /// any ChannelSource other than A or B the result is null; an empty list comes back when
        /// the chosen input has sent no names.
        /// </summary>
        public List<DomainDisplayNames> DeployCommand()
        {
            List<DomainDisplayNames> activeNames = null;

            switch (ChannelSource)
            {
                case ChannelSource.A:
                    lock (readFloatsLock)
                        activeNames = new List<DomainDisplayNames>(readFloats);
                    break;
                case ChannelSource.B:
                    lock (writeFloatsLock)
                    {
                        activeNames = new List<DomainDisplayNames>(writeFloats);
                        break;
                    }
            }

            return activeNames;
        }

        private void OnNameABSelectChangeHandler(object sender, ValueEventArgs e)
        {
            if (e is EnumValueEventArgs<ChannelSource> newValue)
            {
                // Only a real change triggers a display refresh; arguments of any other type are
                // ignored.
                if (ChannelSource != newValue.EnumValue)
                {
                    ChannelSource = newValue.EnumValue;
                    updateFunctionDisplay();
                }
            }
        }

        private void OnInputARouteNamesChangeHandler(object sender, ValueEventArgs e)
        {
            copyDomainNamesAndNotify(e, readFloats, readFloatsLock);
        }

        private void OnInputBRouteNamesChangeHandler(object sender, ValueEventArgs e)
        {
            copyDomainNamesAndNotify(e, writeFloats, writeFloatsLock);
        }

        private void copyDomainNamesAndNotify(ValueEventArgs newValue, List<DomainDisplayNames> outList, object outListLockObject)
        {
            // A wrong argument type is logged and leaves the stored list and the display
            // untouched.
            if (!(newValue is DomainNamesValueEventArgs inputNames))
            {
                Logger.TraceEvent(TraceEventType.Error, 0,
                    $"CopyDomainNamesAndNotify received ValueEventArgs of type {newValue.GetType()}, expected: DomainNamesValueEventArgs.");
                return;
            }

            lock (outListLockObject)
            {
                // Clearing before adding makes the list mirror the latest event only; a null
                // DomainNames leaves it empty rather than keeping old names.
                outList.Clear();

                if (inputNames.DomainNames != null)
                    outList.AddRange(inputNames.DomainNames);

            }
            // Notification happens after the lock is released, so the callback runs without
            // holding it.
            updateFunctionDisplay();
        }
    }
}
