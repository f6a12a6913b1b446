/*
 * Boolean generic function whose switch assigner, snapshot storage and grouping are wired up in
 * the constructor, with the grouping chosen by OptionsHelper, and whose hardware update is handed
 * to the BitmapSettings object.
 */
using System;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class PathLoader : BoolGenericFunction
    {
        public enum OptionsHelper
        {
            nameToken = 0,
            reasonCount = 1
        }

        private static readonly BoolValueEventArgs trueValue = BoolValueEventArgs.True;
        private static readonly BoolValueEventArgs falseValue = BoolValueEventArgs.False;
        private readonly BitmapSettings settings;

        /// <summary>
        /// For a slave regularity with reasonCount grouping the start value is forced to false
        /// whatever defaultValue is; in every other case defaultValue is used.
        /// </summary>
        public PathLoader(string name, AssignerRegularity regularity, int regular, int index, bool defaultValue, BitmapSettings settings, OptionsHelper groupingMode, string[] legends = null)
            : base(ToValue(AssignerRegularityHelper.IsSlaveRegularity(regularity) && groupingMode == OptionsHelper.reasonCount ? false : defaultValue), false)
        {
            this.settings = settings;
            //Configure function group behaviour
            GenericGrouping grouping;
            switch (groupingMode)
            {
                case OptionsHelper.nameToken:
                    grouping = new LinkToMasterSlaveGenericGrouping((GenericFunction)this);
                    break;

                case OptionsHelper.reasonCount:
                    grouping = new BoolRelativeMasterSlaveGenericGrouping(this);
                    break;

                // Any other OptionsHelper value throws.
                default:
                    throw new ArgumentOutOfRangeException("groupingMode");
            }

            // Without legends the assigner falls back to StandardLegends.InLegends; storage uses
            // the settings' AutoSection.
            this.SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular, index, legends ?? StandardLegends.InLegends, this), // .AssignerFunction
                new SnapshotStorageGenericStorage(this, settings.AutoSection, null), // .StorageFunction
                grouping // .GroupingFunction
            );
        }

        /// <summary>
        /// Returns the shared True and False instances instead of creating new ones.
        /// </summary>
        private static BoolValueEventArgs ToValue(bool value)
        {
            return value ? trueValue : falseValue;
        }

        protected override void UpdateHardware()
        {
            settings.UpdateActivator();
        }
    }
}
