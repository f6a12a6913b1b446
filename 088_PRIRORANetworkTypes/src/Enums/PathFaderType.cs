/*
 * Which fader a path uses: none is 0, primary is 1 and secondary is 2.
 */
namespace PRIRORA.NetworkTypes.Enums
{
    public enum PathFaderType
    {
        None = 0,
        PrimaryFader = 1,
        SecondaryFader = 2
    }
}
