/*
 * Names the left (0) and right (1) browser panes.
 */
namespace PRIRORA.NetworkTypes
{
    public enum BrowserPaneType
    {
        LeftPane,
        RightPane
    }
}
