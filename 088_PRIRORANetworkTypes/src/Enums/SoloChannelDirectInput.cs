/*
 * Solo direct input source: default input is 0 and external input is 1.
 */
namespace PRIRORA.NetworkTypes.Enums
{
    public enum SoloChannelDirectInput
    {
        DefaultInput     = 0,
        ExternalInput    = 1
    };
}
