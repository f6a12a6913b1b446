using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.FrontPanel.Data
{
    /// <summary>
    /// The console-wide VCA control settings among the data root's children. Its one caller (the
    /// root) only makes it and adds it as a child.
    /// </summary>
    public class VcaControlGlobalSettingsViewModel : ContainerViewModel
    {
    }
}
