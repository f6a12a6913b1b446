/*
 * Event payload carrying an array of channel block route names.
 */
using System;

namespace PRIRORA.Routing.ViewModels.RecorderRouting
{
    public class ChannelBlockRouteNamesEventArgs : EventArgs
    {
        public ChannelBlockRouteNamesEventArgs(string[] channelBlockRouteNames)
        {
            _channelBlockRouteNames = channelBlockRouteNames;
        }

        /// <summary>
        /// Returns the constructor's array itself, so edits to it are shared.
        /// </summary>
        public string[] ChannelBlockRouteNames => _channelBlockRouteNames;

        private readonly string[] _channelBlockRouteNames;
    }
}
