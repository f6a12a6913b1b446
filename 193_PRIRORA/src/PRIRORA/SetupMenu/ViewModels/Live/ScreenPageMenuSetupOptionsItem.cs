/*
 * Entries of the options sub-level, reached through the setup entry Options.
 */
namespace PRIRORA.SetupMenu.ViewModels.Live
{
    public enum ScreenPageMenuSetupOptionsItem
    {
        Console,
        System,
        Surface,
        User,
        Remote,
        Network
    }
}
