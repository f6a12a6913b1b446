/*
 * Builds a real-valued pan function for one leg of the pan, from -1 to 1, shown on a knob as
 * left/right. The caller supplies the pan parameter, initial value and legends, so one class
 * serves every leg. The constructor pairs the knob with option-dependent storage and link-to
 * master/slave grouping.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Options;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    /// <summary>
    /// Applies to one of the four legs of the Pan (i.e. left/right/front/rear)
    /// </summary>
    class PanLegLeftRightFunction : PanningRealGenericFunction
    {
        public PanLegLeftRightFunction(string name, AssignerRegularity regularity, int regular, int index, PanSection panSection, 
                                       PanParameter panParameter, RealValueEventArgs initValue, IReadOnlyList<string> legends)
            : base(panSection, panParameter, initValue, -1, 1, double.NaN, double.NaN)
        {
            var assignerFunction = new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.DisplayAsPanLeftRight,
                                                                 legends.ToArray(), genFunc: this);
            GenericStorage storage;
            // Offset snapshot storage of the automation section is used outside the control-room
            // core family, and memento file storage in the panning category inside it.
            if (!Options.Options.IsControlRoomCoreFamily)
            {
                storage = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            {
                storage = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.Panning);
            }

            SetFunctions(assignerFunction,
                         storage,
                         new LinkToMasterSlaveGenericGrouping(this)
                         );
        }
    }
}
