/*
 * Selects between the primary and secondary network, numbered zero and one.
 */
namespace PRIRORA.DanteDotNet
{
    public enum NetworkId
    {
        Primary=0,
        Secondary=1,
    }
}
