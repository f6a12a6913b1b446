/*
 * Lists browse kinds as uint values, each a distinct power of two.
 */
namespace SolteRen.Browsing
{
    public enum BrowseTypes : uint
    {
        Device              = 1,
        ConMonDevice        = 4,
        SafeModeDevice      = 8,
        SdpDescriptor       = 128,
    }
}
