/*
 * Defines three balance modes by declaration order, from BalancedMono = 0 to UnbalancedMultiLeg =
 * 2.
 */
namespace PRIRORA.NetworkTypes
{
    public enum OutputBalanceMode
    {
        BalancedMono,
        UnbalancedMono,
        UnbalancedMultiLeg
    }
}
