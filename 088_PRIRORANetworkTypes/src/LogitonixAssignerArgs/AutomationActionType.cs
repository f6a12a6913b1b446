/*
 * Start and end markers for an automation action, with values 0 and 1.
 */
namespace PRIRORA.NetworkTypes.LogitonixAssignerArgs
{
    public enum AutomationActionType
    {
        AAT_AutomationActionStart,
        AAT_AutomationActionEnd
    }
}
