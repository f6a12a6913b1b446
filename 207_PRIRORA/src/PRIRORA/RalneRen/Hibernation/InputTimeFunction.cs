/*
 * A real-valued time setting shown as a knob. groupedMin and groupedMax are passed to the base as
 * its bounds. Control room core builds store the value in a memento file; other builds store it in
 * the showfile. It has no grouping, and its hardware update does nothing.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Options;

namespace PRIRORA.RalneRen.Hibernation
{
    public class InputTimeFunction : RealGenericFunction
    {
        public InputTimeFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, FileStorageFileId fileId, RealValueEventArgs initValue, double groupedMin, double groupedMax)
            : base(initValue, groupedMin, groupedMax)
        {
            GenericStorage storage;
            if (Options.Options.IsControlRoomCoreFamily)
            {
                // fileId is used only on this path; the showfile path ignores it.
                storage = new MementoFileStorageGenericStorage(this, fileId, FileStorageCategory.Misc, false);
            }
            else
            {
                storage = new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc);
            }
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, regular, index,
                    DisplayAs.DisplayAsReal,
                    legends, this,
                    false,
                    ScaleType.Linear,
                    double.NaN, double.NaN, 1,
                    DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Auto, false, false),
                storage,
                new NoGenericGrouping(this)
            );
        }

        /// <summary>
        /// Empty: the time value is only read by others and drives no hardware here.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}
