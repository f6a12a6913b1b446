/*
 * Supplies fixed settings for a memory-backed I/O project: Unicode text, 1024, 0, no PrintImage
 * and the shared InternalIODriver trace source. It also holds the memory and vector objects built
 * from its number.
 */
using AudioEngine;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using System;
using System.Text;

namespace PRIRORA.LocalIO
{
    internal sealed class ProjectRegistryTree : PartitionSerializerRegistryTree
    {
        readonly MemoryDesignerRegistryTree memory;
        readonly VectorRegistryTree vector;

        public static GroupToken EnableToolboxAndTestStream { get { return GroupToken.DisableDrive; } }

        public ProjectRegistryTree(Int32 number)
        {
            memory = EnableToolboxAndTestStream.FreeCondition(number);
            // Memory is assigned first, so ViewDisk is already set if the VectorRegistryTree
            // constructor reads it through this. UpdateResourceAndTestStream is still null at that
            // point.
            vector = new VectorRegistryTree(this);
        }

        public VectorRegistryTree UpdateResourceAndTestStream { get { return vector; } }
        public Encoding UncheckImage { get { return Encoding.Unicode; } }
        public UInt32 HideBookmark { get { return 1024u; } }
        public UInt32 IncreaseDockingPane { get { return 0u; } }
        public MemoryDesignerRegistryTree ViewDisk { get { return memory; } }
        AddinStreamRegistryTree PartitionSerializerRegistryTree.PrintImage { get { return null; } }
        public PRIRORA.Severity.SeverityTraceSource Trace { get { return InternalIODriver.Trace; } }

    }
}
