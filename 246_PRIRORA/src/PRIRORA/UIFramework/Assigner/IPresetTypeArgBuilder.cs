/*
 * Supplies the current preset type as a command argument, and a templates directory name.
 */
using PRIRORA.NetworkTypes;
namespace PRIRORA.UIFramework.Assigner
{
    public interface IPresetTypeArgBuilder
    {
        PresetCommandArg GetCurrentPresetTypeArgs();
        string GetTemplatesDirName();
    }
}
