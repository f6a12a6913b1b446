/*
 * Event arguments carrying one GroupConverter; it is set in the constructor, and the private
 * setter leaves it read-only to event handlers.
 */
using System;

namespace AudioEngine
{
    /// <summary>
    /// Gets the BL status
    /// </summary>
    internal class PathTree : EventArgs
    {
        private GroupConverter blacklightDeviceStatus;

        public PathTree(GroupConverter blacklightDeviceStatus)
        {
            BlacklightDeviceStatus = blacklightDeviceStatus;
        }

        public GroupConverter BlacklightDeviceStatus
        {
            get { return blacklightDeviceStatus; }
            private set { blacklightDeviceStatus = value; }
        }
    }
}
