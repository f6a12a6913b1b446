/*
 * Lists the live I/O setup views; Unknown comes first, so it is the default.
 */
namespace PRIRORA.SetupMenu.ViewModels.Live
{
    public enum IoSetupView
    {
        Unknown,
        General,
        Dante,
    }
}
