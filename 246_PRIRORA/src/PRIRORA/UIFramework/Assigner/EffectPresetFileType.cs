/*
 * Lists the two kinds of effect preset file.
 */
namespace PRIRORA.UIFramework.Assigner
{
    public enum EffectPresetFileType
    {
        EffectRackParams,
        WholeRack,
    }
}
