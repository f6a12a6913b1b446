/*
 * Entries of the setup sub-level; only Options leads to the options sub-level.
 */
namespace PRIRORA.SetupMenu.ViewModels.Live
{
    public enum ScreenPageMenuSetupItem
    {
        Options,
        ConsoleConfiguration,
        IO,
        MelleNor,
        Showfiles,
        Presets,
        LayerManager,
        System,
        Power
    }
}
