/*
 * Exposes two get-only members: an LED switch, ClearAllChannelAttentions, and an
 * LedAssignerControlViewModel, AnyAttentionEngaged.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasChannelAttentions
    {
        LedSwitchAssignerControlViewModel ClearAllChannelAttentions { get; }
        LedAssignerControlViewModel AnyAttentionEngaged { get; }
    }
}
