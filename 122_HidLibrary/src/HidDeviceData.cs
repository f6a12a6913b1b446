using System.Collections.Generic;
using System.Linq;
using HidSharp.Reports;

namespace HidLibrary
{
    /// <summary>
    /// One input report read from a HID device, with the device's report descriptor to read its
    /// values by usage. A node is a collection of the descriptor: node 0 is the top-level
    /// collection and the collections inside it follow in the order the descriptor opens them (a
    /// multi-touch digitizer's finger collections are nodes 1 to n). A usage is looked for only
    /// among the items that sit directly in the node.
    /// </summary>
    public class HidDeviceData
    {
        public enum ReadStatus
        {
            Success = 0,
            WaitTimedOut = 1,
            WaitFail = 2,
            NoDataRead = 3,
            ReadError = 4,
            NotConnected = 5
        }

        private readonly List<DescriptorCollectionItem> m_nodes = new List<DescriptorCollectionItem>();
        private readonly List<KeyValuePair<DataItem, int>> m_itemOffsets = new List<KeyValuePair<DataItem, int>>();

        /// <summary>
        /// A report as read, its first byte the report id (0 when the device uses none), and the
        /// device's raw report descriptor.
        /// </summary>
        public HidDeviceData(byte[] data, ReadStatus status, byte[] reportDescriptor)
            : this(data, status, new ReportDescriptor(reportDescriptor))
        {
        }

        internal HidDeviceData(byte[] data, ReadStatus status, ReportDescriptor descriptor)
        {
            Data = data;
            Status = status;

            Report report;
            if (status != ReadStatus.Success || data.Length == 0
                || !descriptor.TryGetReport(ReportType.Input, descriptor.ReportsUseID ? data[0] : (byte)0, out report))
            {
                return;
            }

            AddNodes(report.DeviceItem);
            report.Read(data, 0, (buffer, bitOffset, dataItem, indexOfDataItem) =>
                m_itemOffsets.Add(new KeyValuePair<DataItem, int>(dataItem, bitOffset)));
        }

        public byte[] Data { get; private set; }

        public ReadStatus Status { get; private set; }

        public int GetNodeCount()
        {
            return m_nodes.Count;
        }

        public bool GetValue(ushort node, ushort page, ushort usage, out int value)
        {
            value = 0;
            if (!TryFindUsage(node, page, usage, out var item, out var bitOffset, out var element))
                return false;
            value = item.ReadLogical(Data, bitOffset, element);
            return true;
        }

        /// <summary>
        /// Whether the button of that usage is on in this report (a touch's tip switch while it
        /// is down).
        /// </summary>
        public bool HasUsage(ushort node, ushort page, ushort usage)
        {
            return TryFindUsage(node, page, usage, out var item, out var bitOffset, out var element)
                && item.ReadLogical(Data, bitOffset, element) != 0;
        }

        public bool GetRange(ushort node, ushort page, ushort usage, out int min, out int max)
        {
            min = max = 0;
            if (!TryFindUsage(node, page, usage, out var item, out _, out _))
                return false;
            min = item.LogicalMinimum;
            max = item.LogicalMaximum;
            return true;
        }

        public bool Supports(ushort node, ushort page, ushort usage)
        {
            return TryFindUsage(node, page, usage, out _, out _, out _);
        }

        private void AddNodes(DescriptorCollectionItem collection)
        {
            m_nodes.Add(collection);
            foreach (var child in collection.ChildItems.OfType<DescriptorCollectionItem>())
                AddNodes(child);
        }

        private bool TryFindUsage(ushort node, ushort page, ushort usage, out DataItem item, out int bitOffset, out int element)
        {
            uint fullUsage = (uint)page << 16 | usage;
            if (node < m_nodes.Count)
            {
                foreach (var itemOffset in m_itemOffsets.Where(pair => pair.Key.ParentItem == m_nodes[node]))
                {
                    for (element = 0; element < itemOffset.Key.ElementCount; element++)
                    {
                        if (itemOffset.Key.Usages.GetValuesFromIndex(element).Contains(fullUsage))
                        {
                            item = itemOffset.Key;
                            bitOffset = itemOffset.Value;
                            return true;
                        }
                    }
                }
            }

            item = null;
            bitOffset = element = 0;
            return false;
        }
    }
}
