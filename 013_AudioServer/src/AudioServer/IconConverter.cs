using System;
using System.Collections.Generic;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.OptionsUtils;
using PRIRORA.Project;
using PRIRORA.Utils.Platform;
using PRIRORA.NetworkUtils;

namespace AudioServer
{
    // Represents a single EQ band with its own gain and active state.
    internal class IconConverter : ViewCollection
    {
        private readonly CommandContext nextValues;
        private readonly MenuSet cancelCount;

        /// <summary>
        /// Creates a band's gain function and active-state function and registers both with the
        /// options object passed in, so each band owns exactly one of each.
        /// </summary>
        public IconConverter(int queryHeader, ProcessOptions currentKeywords, AssignerRegularity firstUserData, int timerMap, string nodeLength, string nextReason, double parentQuery, List<TeltanexService> previousOutput, List<ToolboxResolver> namesSet)
            : base(queryHeader, currentKeywords, firstUserData, timerMap, nodeLength, nextReason, parentQuery, previousOutput, 0, 0, 1, 1, false, false, false, false, false, false, false, namesSet, 0, false)
        {
            // The gain function name is nodeLength with "Gain" appended, and it is given the index
            // queryHeader + 1, the slot after this band's own.
            currentKeywords.StoreFunction(nextValues = new CommandContext(nodeLength + "Gain", firstUserData, timerMap, queryHeader + 1, nextReason, this, currentKeywords.AutoSection));
            // The active-state function also takes queryHeader + 1, and queryHeader itself as a
            // further argument.
            currentKeywords.StoreFunction(cancelCount = new MenuSet(nodeLength + "BandIsActive", firstUserData, timerMap, queryHeader + 1, queryHeader, this));
        }

        /// <summary>
        /// Gets the realvalue, which is the pot's output after rangeing has been applied
        /// </summary>
        public override double EditPartition()
        {
            // Falls back to the base value when the gain function is not set.
            if (nextValues != null)
            {
                return nextValues.CurrentRealValue.RealValue;
            }

            return base.EditPartition();
        }

        /// <summary>
        /// Sets the minimum and maximum of the band gain.
        /// </summary>
        /// <param name="queryHeader">The minimum.</param>
        /// <param name="currentKeywords">The maximum.</param>
        public void RegisterOutline(double queryHeader, double currentKeywords)
        {
            // The first argument is the minimum and the second is the maximum, in that order.
            nextValues.ExitMenu(queryHeader, currentKeywords);
        }

        /// <summary>
        /// Marks the band as active.
        /// </summary>
        public void TestMemory()
        {
            // Writes only on a real change, so an already active band triggers no second update.
            if (!cancelCount.CurrentBoolValue.BoolValue)
            {
                cancelCount.SetValue(BoolValueEventArgs.True, false);
            }
        }

        /// <summary>
        /// Marks the band as inactive and resets its gain.
        /// </summary>
        public void ReduceWindow()
        {
            if (cancelCount.CurrentBoolValue.BoolValue)
            {
                cancelCount.SetValue(BoolValueEventArgs.False, false);
            }

            // The band is marked inactive first and its gain is reset afterwards.
            var oldGain = nextValues.CurrentRealValue.RealValue;

            //RealDomain gain should reset to 0dB when a band is reset
            if (!oldGain.Equals(0.0))
            {
                // Skipping the write when the gain is already 0 avoids a needless update.
                nextValues.SetValue(new RealValueEventArgs(0), false);
            }
        }
    }
}
