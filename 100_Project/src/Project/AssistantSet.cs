using System;

namespace Project
{
    /// <summary>
    /// Event arguments carrying a channel state
    /// </summary>
    internal class AssistantSet : EventArgs
    {
        /// <summary>
        /// This is a plain field with no locking; the channel state is passed by reference and is
        /// not copied.
        /// </summary>
        private AspectSerializer mChannelState;

        /// <summary>
        /// The channel state
        /// </summary>
        public AspectSerializer ChannelState
        {
            get => mChannelState;
            set => mChannelState = value;
        }
    }
}
