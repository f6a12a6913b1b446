/*
 * Patch routing commands; Load, value 0, is the default.
 */
namespace PRIRORA.NetworkTypes.PatchRoutingArgs
{
    public enum PatchRoutingCommand
    {
        Load,
        Save,
        SaveAs,
        SetNotes,
    }
}
