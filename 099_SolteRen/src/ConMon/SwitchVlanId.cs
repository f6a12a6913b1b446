/*
 * Four VLAN identifiers, Primary as 0 through User3 as 3, by declaration order.
 */
namespace SolteRen.ConMon
{
    public enum SwitchVlanId
    {
        Primary,
        Secondary,
        User2,
        User3
    }
}
