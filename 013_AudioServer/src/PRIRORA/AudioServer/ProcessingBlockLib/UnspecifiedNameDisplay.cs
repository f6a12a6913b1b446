using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.ProcessingBlockLib
{
    /// <summary>
    /// A class implementing INameDisplay that provides an empty name display
    /// </summary>
    public class UnspecifiedNameDisplay : INameDisplay
    {
        #region Display Method

        /// <summary>
        /// generates a channel name display
        /// </summary>
        public void GenerateNameDisplay(NameDisplayParameters dispParams, ChannelNameOptionDisplayValueEventArgs channelName)
        {
            channelName.UserLabel = string.Empty;
            channelName.InheritedLabel = string.Empty;
            channelName.IoLogicalDevice = string.Empty;
            channelName.IoPhysicalDevice = string.Empty;
            channelName.PathNumber = string.Empty;
        }

        #endregion
    }
}
