/*
 * Two client locations: within the server app or outside it.
 */
namespace PRIRORA.ProjectLib
{
    public enum ClientLocation
    {
        WithinServerApp,
        OutsideServerApp,
    }
}
