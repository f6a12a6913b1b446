/*
 * Names the two details views: Settings and Routes.
 */
namespace PRIRORA.FrontPanel.IOSetup.Details
{
    public enum View
    {
        Settings,
        Routes,
    }
}
