using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    /// <summary>
    /// Query mode setup page: a child of the system setup page. SystemSetup only makes it and registers it as a
    /// child; no caller names a member, so it holds no controls of its own.
    /// </summary>
    public sealed class QueryModeSetup : ContainerViewModel
    {
    }
}
