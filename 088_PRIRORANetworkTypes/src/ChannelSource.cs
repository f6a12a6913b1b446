using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// The source for a DAW Control Channel Strip Controller.
    /// ChannelSourceA - the first strip the Daw Control can control / show
    /// ChannelSourceB - the second strip in Dual Mode
    /// </summary>
    public enum ChannelSource : int
    {
        /// <summary>
        /// Unknown is 0, so an unset source selects neither strip. A is 1 and B is 2.
        /// </summary>
        Unknown,
        A,
        B
    }
}
