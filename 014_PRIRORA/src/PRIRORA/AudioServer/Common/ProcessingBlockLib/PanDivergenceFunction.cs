/*
 * Builds a divergence pan function from 0 to 100 that serves either plain divergence or front/rear
 * divergence, depending on the parameter passed in. That parameter picks the initial value and the
 * knob legends. Storage follows the control-room-core option, and grouping is link-to
 * master/slave.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Options;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    internal class PanDivergenceFunction : PanningRealGenericFunction
    {
        /// <summary>
        /// Both initial values are 0, so the choice made in the base call does not change the
        /// starting value at present.
        /// </summary>
        private static readonly RealValueEventArgs s_divergenceInitVal = RealValueEventArgs.GetRealValueEventArgs(0);
        private static readonly RealValueEventArgs s_frontRearDivergenceInitVal = RealValueEventArgs.GetRealValueEventArgs(0);

        public PanDivergenceFunction(string name, AssignerRegularity regularity, int regular, int index, PanSection panSection,
                                     PanParameter divergencePanParameter)
            : base(panSection, divergencePanParameter,
                  divergencePanParameter == PanParameter.FrontRearDivergence ? s_frontRearDivergenceInitVal : s_divergenceInitVal,
                    0, 100, double.NaN, double.NaN)
        {
            // Any parameter other than FrontRearDivergence gets the plain divergence legends.
            var assignerFunction = new KnobGenericAssignerFunction(name,
                                                                   regularity, regular, index,
                                                                   DisplayAs.DisplayAsPanDivergence,
                                                                   divergencePanParameter == PanParameter.FrontRearDivergence
                                                                       ? StandardLegends.PanFrontRearDivergenceLegends
                                                                       : StandardLegends.PanDivergenceLegends,
                                                                   genFunc: this);

            GenericStorage storage;
            // Outside the control-room core family the value is stored as an offset snapshot of
            // the automation section; inside it, in a memento file under the panning category.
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
