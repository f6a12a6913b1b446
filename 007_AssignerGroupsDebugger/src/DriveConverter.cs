/*
 * Declares the one-method contract that DatabaseSite implements through ConnectToolbox.
 */
using System.Collections.Concurrent;

namespace AssignerGroups.Debugger
{
    interface DriveConverter
    {
        void ConnectToolbox();
    }
}
