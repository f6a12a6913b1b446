/*
 * Two name display options that fill fields of a ChannelNameOptionDisplayValueEventArgs from the
 * first entry of the input route names in NameDisplayParameters. Each writes an empty string when
 * there are no route names. The inherited-label option copies that entry's InheritedLabel. The
 * logical-device option shows the full domain name for slave paths or a single entry, and only the
 * slot when there are several entries.
 */
using System.Linq;

using PRIRORA.AudioServer.ProcessingBlocks.Name.OutputConversion.NameDisplay;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.ProcessingBlockLib
{

    public class InheritedLabelNameDisplay : INameDisplay
    {
        public void GenerateNameDisplay(NameDisplayParameters dispParams, ChannelNameOptionDisplayValueEventArgs channelNameArgs)
        {
            if (dispParams?.InputRouteNames == null || dispParams.InputRouteNames.Count == 0)
            {
                channelNameArgs.InheritedLabel = string.Empty;
                return;
            }

            // Only the first route name is used; later entries are ignored.
            channelNameArgs.InheritedLabel = dispParams.InputRouteNames.First().InheritedLabel;
        }
    }

    public class IoLogicalDeviceNameDisplay : INameDisplay
    {
        public void GenerateNameDisplay(NameDisplayParameters dispParams, ChannelNameOptionDisplayValueEventArgs channelName)
        {
            var inputRouteNames = dispParams.InputRouteNames;
            if (inputRouteNames == null || inputRouteNames.Count == 0)
            {
                channelName.IoLogicalDevice = string.Empty;
                return;
            }

            var displayName = inputRouteNames.First();
            // A first entry without a logical device gives an empty string, even if later entries
            // have one.
            if(displayName.Logical == null)
            {
                channelName.IoLogicalDevice = string.Empty;
                return;
            }

            string ioLogicalDevice;
            // Example: a master path with two route names shows only the slot of the first entry's
            // domain name, while the same path with one route name shows the full display domain
            // name.
            if(dispParams.IsSlaveRegularity)
                ioLogicalDevice = displayName.Logical.DisplayDomainName();
            else if (inputRouteNames.Count == 1)
                ioLogicalDevice = displayName.Logical.DisplayDomainName();
            else
                ioLogicalDevice = displayName.Logical.DomainName.Slot;

            channelName.IoLogicalDevice = ioLogicalDevice;
        }
    }
}
