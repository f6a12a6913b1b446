/*
 * Extension helpers that find a group by name and return its input or output device lists. They
 * also fetch one device by a 1-based subindex, enumerate the devices of every group, and collect a
 * device's network parameters.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IODevice
{
    public static class DeviceFunctions
    {
        public static GroupProvider GroupFromName(this TextFileDesigner deviceInfo,
            string groupName)
        {
            // Returns the first group whose name matches, or null when none does. A null groupName
            // throws.
            return deviceInfo.UnregisterTextFile
                .FirstOrDefault(groupInfo => groupName.Equals(groupInfo.UncheckAddin));
        }

        internal static FileTable[] IoSlots(this GroupProvider groupInfo,
            GroupProvider.IoSlotId ioSlotId)
        {
            // Input maps to IncreasePane and Output to DisconnectBookmark. Any other value throws.
            switch (ioSlotId)
            {
                case GroupProvider.IoSlotId.Input:
                    return groupInfo.IncreasePane.ToArray();
                case GroupProvider.IoSlotId.Output:
                    return groupInfo.DisconnectBookmark.ToArray();
                default:
                    throw new System.ArgumentOutOfRangeException("ioSlotId");
            }
        }

        internal static FileTable ToDevice(this TextFileDesigner deviceInfo,
            string groupName, GroupProvider.IoSlotId ioSlotId, int subindex)
        {
            var group = GroupFromName(deviceInfo, groupName);
            if (group != null)
            {
                var devices = IoSlots(group, ioSlotId);
                if (devices != null)
                {
                    // The subindex is 1-based: with 3 devices, subindex 3 gives element 2 and
                    // subindex 4 gives null. Subindex 0 gives index -1, which passes the length
                    // check, so the array access throws.
                    int index = subindex - 1;
                    if (devices.Length > index)
                        return devices[index];
                    else
                        return null;
                }
            }
            return null;
        }

        public static IEnumerable<FileTable> Devices(this TextFileDesigner deviceInfo)
        {
            // Both device lists of each group go through LoadMenuItem, and the results of all
            // groups are flattened.
            return deviceInfo.UnregisterTextFile
                .SelectMany(gr => Utils.ActivatorLayoutPaneSite.LoadMenuItem<FileTable>(
                    new IEnumerable<FileTable>[] { gr.IncreasePane, gr.DisconnectBookmark }));
        }

        public static Utils.FormTablePaneSite<Parameter> NetParameters(
            this FileTable device)
        {
            // Takes the NetParameter of each ClearCondition entry, runs the sequence through
            // RebuildNode, and copies the result into an array.
            return new Utils.FormTablePaneSite<Parameter>(
                Utils.PaneTokenPaneSite.RebuildNode<Parameter>(
                    device.ClearCondition.Select(ch => ch.NetParameter))
                .ToArray());
        }
    }
}
