using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Channel
{
    /// <summary>
    /// A strip whose select switch a selection manager can press, alone or as part of a range.
    /// </summary>
    public interface ISelectionStrip
    {
        ISelectionManager SelectionManager { get; set; }

        LedSwitchAssignerControlViewModel SelectSwitch { get; }

        bool HasTouches { get; }
    }
}
