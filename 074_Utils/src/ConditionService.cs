/*
 * Enum with three states, declared in order: None, Yes and No.
 */
namespace PRIRORA.UtilsLib
{
    public enum ConditionService
    {
        None,
        Yes,
        No
    }
}
