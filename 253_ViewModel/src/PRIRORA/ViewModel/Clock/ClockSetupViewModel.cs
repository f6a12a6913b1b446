using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Clock
{
    /// <summary>
    /// The clock set-up page among the front panel's data root's children. Its one caller (the
    /// root) only makes it and adds it as a child; no view or group names a control of its own.
    /// </summary>
    public class ClockSetupViewModel : ContainerViewModel
    {
    }
}
