/*
 * Defines four preset commands by declaration order, from Load = 0 to SetNotes = 3.
 */
namespace PRIRORA.NetworkTypes
{
    public enum PresetCommand
    {
        Load,
        Save,
        SaveAs,
        SetNotes
    };
}
