/*
 * Defines a real-valued generic function with default 500 and the pair 100 and 1000 passed to the
 * base. It registers an integer-display knob with StandardLegends.MeterReleaseLegends, offset link
 * behaviour and unknown units, plus snapshot storage and master-slave link grouping. Its hardware
 * update does nothing, so the ImageTable is used only for the storage's AutoSection.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class XmlFileConverter : RealGenericFunction
    {
        // Constants
        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(500);

        // Fields
        private readonly ImageTable captionDisposed;

        // Constructors
        public XmlFileConverter(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, ImageTable nodeLength) : base(currentCancel, 100, 1000, double.NaN, double.NaN, false)
        {
            captionDisposed = nodeLength;

            SetFunctions(
                      new KnobGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, DisplayAs.DisplayAsInt, StandardLegends.MeterReleaseLegends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Offset),
                      new SnapshotStorageGenericStorage(this, captionDisposed.AutoSection),
                      new LinkToMasterSlaveGenericGrouping(this)
                      );
        }

        // Methods
        private void QuoteStream() { }
        protected override void UpdateHardware()
        {
        }
    }
}
