/*
 * Lists the two framework text controls a value can select: TextBlock and TextBox.
 */
namespace PRIRORA.GUIUtils
{
    public enum OverflowTextFrameworkControl
    {
        TextBlock,
        TextBox
    }
}
