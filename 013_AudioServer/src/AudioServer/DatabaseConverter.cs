/*
 * Enum-valued generic function over AutomationMode whose choices are every AutomationMode except
 * the one with value 0. The constructor wraps the initial mode for the base, then installs an
 * assigner function, showfile storage and no grouping, each built around this instance. When the
 * base calls UpdateHardware, the AutoBlock given at construction is handed to the LineQueue's
 * IncreasePlugin.
 */
using System;
using System.Linq;
using PRIRORA.AudioServer.Automation;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class DatabaseConverter : EnumGenericFunction<AutomationMode>
    {
        private readonly AutoBlock queryDisposedAndcurrentKeywords;

        private readonly LineQueue handlerIDAndcurrentKeywords;

        /// <summary>
        /// The static mode list is passed to the base before any instance field is assigned, which
        /// works because static fields are initialized before the first instance is built.
        /// </summary>
        public DatabaseConverter(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, string[] nodeLength, AutoBlock nextReason, LineQueue parentQuery, AutomationMode previousOutput)
            : base(
                new EnumValueEventArgs<AutomationMode>(previousOutput),
                childPropStoreAndcurrentKeywords,
                false)
        {
            handlerIDAndcurrentKeywords = parentQuery;
            queryDisposedAndcurrentKeywords = nextReason;

            SetFunctions(
                new EnumGenericAssignerFunction<AutomationMode>(
                    queryHeader,
                    currentKeywords,
                    firstUserData,
                    timerMap,
                    nodeLength,
                    this,
                    DisplayAs.AutomationMode),
                new ShowfileStorageGenericStorage(
                    this,
                    GenericStorageProjectItemType.AutomationMode),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// All possible automation modes.
        /// </summary>
        private static readonly AutomationMode[] childPropStoreAndcurrentKeywords = ((AutomationMode[])Enum.GetValues(typeof(AutomationMode))).Where(sl => (int)sl != 0).ToArray();

        /// <summary>
        /// The valid automation modes.
        /// </summary>
        /// <seealso cref="GenericFunction.ValidEntries" />
        internal AutomationMode[] firstColorAndcurrentKeywords => ValidEntries.ToArray();

        protected override void UpdateHardware()
        {
            // Both fields are set only in the constructor, so each call uses the same queue and
            // block.
            handlerIDAndcurrentKeywords.IncreasePlugin(queryDisposedAndcurrentKeywords);
        }
    }
}
