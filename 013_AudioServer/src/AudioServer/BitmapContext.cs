using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.CmdInterp;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.OptionsUtils;
using PRIRORA.Project;

namespace AudioServer
{
    // Holds the active state of every band and limits how many may be active at once
    internal class BitmapContext : GenericFunction
    {
        private readonly PathDictionary captionDisposed;
        private readonly int lineAvailable;

        /// <summary>
        /// Every band starts inactive, with PathDictionary.keywordsCache entries all false.
        /// nextReason is the largest number of bands that may be active at once.
        /// </summary>
        public BitmapContext(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, PathDictionary nodeLength, int nextReason)
            : base(ValueEventArgs.From(Enumerable.ToList<bool>(Enumerable.Repeat<bool>(false, PathDictionary.keywordsCache))), false)
        {
            SetFunctions(new NoGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, this),
                         new SnapshotStorageGenericStorage(this, nodeLength.AutoSection),
                         new LinkToMasterSlaveGenericGrouping(this));

            captionDisposed = nodeLength;
            lineAvailable = nextReason;
        }

        private void QuoteStream()
        {
        }

        /// <summary>
        /// Get the current band enables, cast to a searchable IEnumerable
        /// </summary>
        public BoolListValueEventArgs InsertCommand
        {
            // Returns null if the current value is not a BoolListValueEventArgs, and the members
            // below would then throw.
            get { return CurrentValue as BoolListValueEventArgs; }
        }

        /// <summary>
        /// Band button pressed by user
        /// </summary>
        /// <param name="queryHeader">Band that was clicked</param>
        /// <param name="currentKeywords">new value</param>
        public void BuildCommand(int queryHeader, SwitchValueEventArgs currentKeywords)
        {
            // Only the press is handled, so a release never toggles the band a second time.
            if (currentKeywords.SwitchValue == SwitchEventType.Pressed)
            {
                // Only a limited number of bands may be active at once.
                // Prevent turning on another band until at least one of the others
                // is inactive.
                if (!InsertCommand.BoolListValue[queryHeader] && RebuildTreeNode >= lineAvailable)
                {
                    TeltanexFactory.queryHeader.TraceEvent(TraceEventType.Error, 0, "Unable to turn on band " + queryHeader + ", max bands already active");
                    return;
                }

                // A new list is built and passed to SetValue, so the current value is not modified
                // in place.
                var requiredPropertiesOnly = new List<bool>(InsertCommand.BoolListValue);
                requiredPropertiesOnly[queryHeader] = !requiredPropertiesOnly[queryHeader];
                SetValue(new BoolListValueEventArgs(requiredPropertiesOnly), false);
            }
        }

        /// <summary>
        /// Turns a band on but never off. If the band is already on, nothing is sent.
        /// </summary>
        public void EditPlugin(int queryHeader)
        {
            if (InsertCommand.BoolListValue[queryHeader])
            {
                return;
            }

            // Prevent turning on another band until at least one of the others
            // is inactive.
            if (RebuildTreeNode >= lineAvailable)
            {
                TeltanexFactory.queryHeader.TraceEvent(TraceEventType.Error, 0, "Unable to turn on band " + queryHeader + ", max bands already active");
                return;
            }

            var requiredPropertiesOnly = new List<bool>(InsertCommand.BoolListValue);
            requiredPropertiesOnly[queryHeader] = true;
            SetValue(new BoolListValueEventArgs(requiredPropertiesOnly), false);
        }

        /// <summary>
        /// Gets the value of the number of Active DSP bands
        /// </summary>
        public int RebuildTreeNode
        {
            // Counts the true entries each time it is read, so it always matches the current list.
            get { return InsertCommand.BoolListValue.Count(x => x); }
        }

        /// <summary>
        /// Updates the hardware with the new group state.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The hardware is updated for the whole band group, not for one band.
            captionDisposed.ExtractConfig();
        }
    }
}
