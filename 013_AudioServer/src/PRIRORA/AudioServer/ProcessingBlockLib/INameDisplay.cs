using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.ProcessingBlockLib
{
    /// <summary>
    /// One channel name option's display: fills its part of a channel's name from the name display parameters.
    /// </summary>
    public interface INameDisplay
    {
        void GenerateNameDisplay(NameDisplayParameters dispParams, ChannelNameOptionDisplayValueEventArgs channelName);
    }
}
