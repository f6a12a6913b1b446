/*
 * Declares a parameterless delegate that returns nothing.
 */
namespace PRIRORA.CmdInterp
{
    public delegate void MenuItemSite();
}
