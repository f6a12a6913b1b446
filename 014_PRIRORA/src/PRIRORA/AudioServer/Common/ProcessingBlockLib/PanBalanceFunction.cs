/*
 * Defines the balance pan function, a real value from -1 to 1 shown on a knob as a balance
 * reading. The constructor builds three parts and hands them to SetFunctions: a knob assigner
 * bound to this function with the caller's legends, a storage picked by the control-room-core
 * option, and a link-to master/slave grouping.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Options;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    internal class PanBalanceFunction : PanningRealGenericFunction
    {
        public PanBalanceFunction(string name,
                                  AssignerRegularity regularity,
                                  int regular,
                                  int index,
                                  PanSection panSection,
                                  PanParameter panParameter,
                                  RealValueEventArgs initValue,
                                  IReadOnlyList<string> legends)
            : base(panSection, panParameter, initValue, -1, 1, double.NaN, double.NaN)
        {
            var assignerFunction = new KnobGenericAssignerFunction(name,
                                                                   regularity, regular, index,
                                                                   DisplayAs.DisplayAsBalance,
                                                                   legends.ToArray(),
                                                                   genFunc: this);

            GenericStorage storage;
            // Outside the control-room core family the value is kept as an offset snapshot of the
            // pan section's automation section; inside it, the value goes to a memento file under
            // the panning category.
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
