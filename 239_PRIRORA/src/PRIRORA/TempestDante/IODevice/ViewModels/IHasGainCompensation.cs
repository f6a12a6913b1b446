/*
 * Exposes compensation members: clip flags through IHasCompensationSignalClipFlags, a real-valued
 * CompensationGainPoint assigner and a CompensatingTrim label display.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasGainCompensation
    {
        /// <summary>
        /// Written as Interfaces.X because that namespace is not imported here; it resolves to the
        /// nested ViewModels.Interfaces namespace.
        /// </summary>
        Interfaces.IHasCompensationSignalClipFlags SignalClipFlags { get; }
        RealAssignerControlViewModel CompensationGainPoint { get; }
        LabelDisplayViewModel CompensatingTrim { get; }
    }
}
