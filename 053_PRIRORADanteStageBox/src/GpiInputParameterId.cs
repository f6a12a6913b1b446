/*
 * Exposes a GPI input's single parameter, its state, which is read-only and mapped to
 * ParameterId.GpiState.
 */
using System.ComponentModel;
using PRIRORA.WelveZo;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.IODevice.Behaviours;

namespace PRIRORA.DanteStageBox
{
    [OriginalStageBoxFeature]
    public enum GpiInputParameterId
    {
        [ReadOnly(true)]
        [ParameterId(ParameterId.GpiState)]
        State
    }
}
