/*
 * Registers for DSP message 68 and turns each message into one BlacklightDeviceStatus per
 * Blacklight port. Each status carries the rank of the sending DSP core and is handed to
 * RebuildControl.
 */
using System;

using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.NetworkTypes.Redundancy;

namespace AudioEngine
{
    internal class BlacklightDeviceStatusPushHandler : ResourceTree
    {
        internal BlacklightDeviceStatusPushHandler(DspConnections serviceIOModuleConnections)
            : base(serviceIOModuleConnections)
        {
            // Done in the constructor, so ListConnection is called for message 68 for as long as
            // this object lives.
            this.DspConnections.FreeEmulator(68, this.ListConnection);
        }

        internal override void ListConnection(CommandTree commandTree)
        {
            RedundancyRank rank = commandTree.FreeEmulator.DspRedundancyRank;
            // For each port the message holds four values in this order: the lower version word,
            // the upper version word, the location as an integer, and an SRC flag where only 1
            // means true. HcType is not set here, so it keeps its default value.
            for (int portIdx = 0; portIdx < ResourceTree.previousKeywords; portIdx++)
            {
                UInt32 ver_LSW = commandTree.DeleteAction();
                UInt32 ver_MSW = commandTree.DeleteAction();

                int deviceLocation = commandTree.ShowPackage();
                bool devHasSrc = (commandTree.ShowPackage() == 1);

                BlacklightDeviceStatus deviceStatus = new BlacklightDeviceStatus
                {
                    DspCoreRedundancyRank = rank,
                    BlacklightPortIndex   = portIdx,
                    LowerVer  = ver_LSW,
                    UpperVer  = ver_MSW,

                    DeviceLocation = (BlacklightDeviceLocation)deviceLocation,
                    DeviceHasSrc = devHasSrc
                };
                
                this.RebuildControl(deviceStatus);
            }
        }
    }
}
