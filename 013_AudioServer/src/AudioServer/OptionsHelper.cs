/*
 * Selects the signal type for a BuilderDictionary owner, using the AutoBpmSignalType enum with
 * Mono as its default. The constructor wires a left-aligned enum assigner, plain snapshot storage
 * and master/slave link grouping. The selector holds only the owner reference. Each hardware
 * update just calls the owner's GenerateConnection, so the owner decides what the chosen type
 * does.
 */
using System;
using System.Xml.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik;

namespace AudioServer
{
    /// <summary>
    /// Auto bpm signal type function class.
    /// </summary>
    internal class OptionsHelper : PRIRORA.GenericFunctionLib.EnumGenericFunction<PRIRORA.NetworkTypes.AutoBpmSignalType>
    {
        public OptionsHelper(string queryHeader, PRIRORA.NetworkTypes.AssignerRegularity currentKeywords, int firstUserData, int timerMap, BuilderDictionary nodeLength) : base(wrapperID, null)
        {
            wrapperLength = nodeLength;
            // The assigner receives the name, the regularity and the two integer indices in that
            // order, followed by the label set from childSession.
            SetFunctions(new GenericAssignerFunction[] { new EnumGenericAssignerFunction<PRIRORA.NetworkTypes.AutoBpmSignalType>(queryHeader, currentKeywords, firstUserData, timerMap, childSession, this, DisplayAs.LeftAlign) }, new PRIRORA.GenericFunctionLib.GenericStorage[] { new SnapshotStorageGenericStorage(this, nodeLength.AutoSection) }, new PRIRORA.GenericFunctionLib.GenericGrouping[] { new LinkToMasterSlaveGenericGrouping(this) });
        }

        private void QuoteStream()
        {
        }
        protected override void UpdateHardware()
        {
            wrapperLength.GenerateConnection();
        }
        private static readonly PRIRORA.NetworkTypes.EnumValueEventArgs<PRIRORA.NetworkTypes.AutoBpmSignalType> wrapperID = new PRIRORA.NetworkTypes.EnumValueEventArgs<PRIRORA.NetworkTypes.AutoBpmSignalType>(PRIRORA.NetworkTypes.AutoBpmSignalType.Mono);
        /// <summary>
        /// Passed to the assigner as its legend set, in the same role the StandardLegends arrays
        /// play in the sibling knobs.
        /// </summary>
        private static readonly string[] childSession = { "Type", "Signal Type" };
        private readonly BuilderDictionary wrapperLength;
    }
}
