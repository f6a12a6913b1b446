/*
 * Exposes a linear knob displayed as a length, with a starting value of 50.0 and limits of 0.0 and
 * 100.0. Its value is saved through an offset snapshot store on the ReferenceDictionary's
 * AutoSection. Each hardware update calls ProcessTemplate on that dictionary.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Platform;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;
using PRIRORA.AudioServer.Common.HTTPLib;
using PRIRORA.AssignerLib;
using PRIRORA.Routers.Remote;

namespace AudioServer
{
    class ConfigOptions : RealGenericFunction
    {
        ReferenceDictionary userDataSet;

        /// <summary>
        /// Unlike the sibling functions, this constructor takes the int second and the
        /// AssignerRegularity third. The knob call below swaps them back into the string,
        /// AssignerRegularity, int, int order the other knob calls use.
        /// </summary>
        public ConfigOptions(string activeSession,
                int parentLock,
                AssignerRegularity optionsCache,
                int managerCollection,
                ReferenceDictionary valuesPosition)
            : base(firstCancel, 0.0, 100.0)
        {
            userDataSet = valuesPosition;
            SetFunctions(
                new KnobGenericAssignerFunction(
                    activeSession,
                    optionsCache,
                    parentLock,
                    managerCollection,
                    DisplayAs.Length,
                    StandardLegends.ReverbDampingLegends,
                    this,
                    false,
                    ScaleType.Linear
                ),
                new OffsetRealSnapshotStorageGenericStorage(
                    this,
                    valuesPosition.AutoSection
                ),
                new OffsetRelativeMasterSlaveGenericGrouping(
                    this
                )
            );
        }
        static readonly RealValueEventArgs firstCancel = new RealValueEventArgs(50.0);

        protected override void UpdateHardware()
        {
            // This is called whatever the knob value is; the method itself reads no value.
            userDataSet.ProcessTemplate();
        }
    }
}
