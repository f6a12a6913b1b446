/*
 * Top-level menu entries; only Setup leads to the setup sub-level.
 */
namespace PRIRORA.SetupMenu.ViewModels.Live
{
    public enum ScreenPageMenuRootItem
    {
        ChannelView,
        Setup,
        Automation,
        Overview,
        Effects,
        Matrix,
        ScreenQuery
    }
}
