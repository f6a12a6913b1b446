using System;

using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    /// <summary>
    /// The FaderDimLevel function: the level by which the fader is dimmed.
    /// </summary>
    internal class PageTree : RealGenericFunction
    {
        private readonly FaderDimProcessingBlock _dimBlock;

        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <param name="name">Function Name</param>
        /// <param name="regularity"> Assigner Regularity</param>
        /// <param name="number"> Path number</param>
        /// <param name="index"> Index of the function</param>
        /// <param name="defaultValue"> Default value</param>
        /// <param name="dimBlock">Fader dim block applying this level</param>
        public PageTree( string name, AssignerRegularity regularity, int number, int index, RealValueEventArgs defaultValue, FaderDimProcessingBlock dimBlock)
            : base(defaultValue, -40.0, 0.0, Double.NaN, Double.NaN, false)
        {
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, number, index, DisplayAs.DisplayAsGain,
                StandardLegends.DimLevelLegends, this, false, ScaleType.Skew, Double.NaN, Double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown,
                KnobGenericAssignerFunction.LinkBehaviour.Auto, false, false, 1.0), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring), new OffsetRelativeMasterSlaveGenericGrouping(this, null) );
            _dimBlock = dimBlock;
        }

        /// <summary>
        /// Function that is called when the function value is changed
        /// Applies the dim to the fader
        /// </summary>
        protected override void UpdateHardware()
        {
            // Any change of level is applied to the fader straight away through the dim block.
            _dimBlock.BatchBuildConnection();
        }
    }
}
