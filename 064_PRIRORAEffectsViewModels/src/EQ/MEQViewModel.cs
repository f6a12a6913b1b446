/*
 * A graphic EQ that also creates a DSP usage view, assigns it to DspUsage and adds it as a child.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.Effects.ViewModels.EQ
{
    public sealed class MEQViewModel : GraphicEQViewModel
    {
        #region Construction
        public MEQViewModel(EffectsRackType effectsRackType, int maxActiveBands)
            : base(effectsRackType, maxActiveBands)
        {
            AddChildren(DspUsage = new DspUsageViewModel());
        }
        #endregion // Construction
    }
}
