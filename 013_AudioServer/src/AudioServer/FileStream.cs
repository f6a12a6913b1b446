/*
 * Exposes one gain-style real value as a knob assigner, with a range of -20 to 20 and a default of
 * 0. It uses offset-based snapshot storage and offset-relative master/slave grouping. On each
 * hardware update it asks the shared ConfigCollection to load this instance's entry.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib.Platform;

namespace AudioServer
{
    internal class FileStream : RealGenericFunction
    {
        private readonly int functionIndex;

        private readonly ConfigCollection configCollection;

        public FileStream(string name, AssignerRegularity regularity, int id, int number, ConfigCollection collection) : base(defaultValue, -20.0, 20.0, double.NaN, double.NaN, false)
        {
            configCollection = collection;
            // number is one-based, so number 1 maps to function index 0.
            functionIndex = number - 1;
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, id, number, DisplayAs.DisplayAsGain, StandardLegends.DynRangeLegends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Offset), new OffsetRealSnapshotStorageGenericStorage(this, collection.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// One default of 0.0 is shared by every instance and given to the base constructor.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);

        protected override void UpdateHardware()
        {
            configCollection.LoadFunction(functionIndex);
        }
    }
}
