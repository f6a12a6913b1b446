/*
 * Abstract base that leaves two UInt32 properties, a MemoryDesignerRegistryTree and an
 * AddinStreamRegistryTree to subclasses. Trace and UncheckImage throw NotSupportedException on
 * every read, so callers must not use them on any instance.
 */
#region Using Directives

using System;
using System.Text;
using PRIRORA.Severity;

#endregion

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Base class for virtual I/O device and/or virtual I/O device connector
    /// </summary>
    internal abstract class PathTypeRegistryTree : PartitionSerializerRegistryTree
    {
        public abstract UInt32 HideBookmark { get; }
        public abstract UInt32 IncreaseDockingPane { get; }
        public abstract MemoryDesignerRegistryTree ViewDisk { get; }
        public abstract AddinStreamRegistryTree PrintImage { get; }

        public SeverityTraceSource Trace
        {
            get { throw new NotSupportedException(); }
        }

        public Encoding UncheckImage
        {
            get { throw new NotSupportedException(); }
        }
    }
}
