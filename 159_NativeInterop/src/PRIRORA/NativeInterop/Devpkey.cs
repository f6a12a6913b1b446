using System;

namespace PRIRORA.NativeInterop
{
    /// <summary>
    /// Device property keys from devpkey.h.
    /// </summary>
    internal static class Devpkey
    {
        internal static readonly DevPropDef.DEVPROPKEY DEVPKEY_Device_LocationInfo =
            new DevPropDef.DEVPROPKEY(new Guid("a45c254e-df1c-4efd-8020-67d146a850e0"), 15);

        internal static readonly DevPropDef.DEVPROPKEY DEVPKEY_Device_InstanceId =
            new DevPropDef.DEVPROPKEY(new Guid("78c34fc8-104a-4aca-9ea4-524d52996e57"), 256);
    }
}
