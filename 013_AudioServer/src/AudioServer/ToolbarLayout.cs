/*
 * Defines the display-smoothing knob for a BuilderDictionary owner, shown as a percentage. The
 * base receives 0 and 100 after a default of 50, so a new instance starts at the midpoint. It uses
 * plain snapshot storage and master/slave link grouping. Each hardware update only calls the
 * owner's OrderAddin.
 */
using System.Xml.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Display smoothing function class.
    /// </summary>
    internal class ToolbarLayout : PRIRORA.GenericFunctionLib.RealGenericFunction
    {
        public ToolbarLayout(string queryHeader, PRIRORA.NetworkTypes.AssignerRegularity currentKeywords, int firstUserData, int timerMap, BuilderDictionary nodeLength) : base(wrapperID, 0, 100, double.NaN, double.NaN)
        {
            wrapperLength = nodeLength;
            // Reads nodeLength.AutoSection during construction, so the owner must already expose
            // it when this function is created.
            SetFunctions(new GenericAssignerFunction[] { new KnobGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, DisplayAs.Percentage, childSession, this) }, new PRIRORA.GenericFunctionLib.GenericStorage[] { new SnapshotStorageGenericStorage(this, nodeLength.AutoSection) }, new PRIRORA.GenericFunctionLib.GenericGrouping[] { new LinkToMasterSlaveGenericGrouping(this) });
        }

        private void QuoteStream()
        {
        }
        protected override void UpdateHardware()
        {
            wrapperLength.OrderAddin();
        }
        private static readonly PRIRORA.NetworkTypes.RealValueEventArgs wrapperID = new PRIRORA.NetworkTypes.RealValueEventArgs(50);
        /// <summary>
        /// Three labels of increasing length, passed to the knob as its legend set.
        /// </summary>
        private static readonly string[] childSession = { "Smth", "Smooth", "Smoothing" };
        private readonly BuilderDictionary wrapperLength;
    }
}
