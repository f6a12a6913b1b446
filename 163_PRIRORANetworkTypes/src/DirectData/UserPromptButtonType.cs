/*
 * Enumerates button sets for user prompts; None is the default value.
 */
namespace PRIRORA.NetworkTypes.DirectData
{
    public enum UserPromptButtonType
    {
        None, Ok, Cancel, OkCancel, YesNo
    }
}
