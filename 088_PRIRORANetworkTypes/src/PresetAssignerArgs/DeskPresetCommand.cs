/*
 * Desk preset commands; MakeCurrent (0) is the default value.
 */
namespace PRIRORA.NetworkTypes.PresetAssignerArgs
{
    public enum DeskPresetCommand
    {
        MakeCurrent,
        Delete,
        DeleteAll
    }
}
