using System;
using System.Runtime.InteropServices;

namespace PRIRORA.NativeInterop
{
    /// <summary>
    /// Device property definitions from devpropdef.h.
    /// </summary>
    internal static class DevPropDef
    {
        /// <summary>
        /// A device property key: the property set GUID and the property id within it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct DEVPROPKEY
        {
            public Guid fmtid;
            public uint pid;

            public DEVPROPKEY(Guid fmtid, uint pid)
            {
                this.fmtid = fmtid;
                this.pid = pid;
            }
        }
    }
}
