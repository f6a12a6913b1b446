/*
 * Defines a command named "TempestUtilsShow" by passing that name and the TempestUtils.ProcessUtil
 * type to the ShowPublicStaticPropertiesCommand base.
 */
using PRIRORA.Diagnostics.Reflection;

namespace PRIRORA.TempestUtils
{
    sealed class StoreTableToolbarProvider : ShowPublicStaticPropertiesCommand
    {
        public StoreTableToolbarProvider()
            : base("TempestUtilsShow", typeof(TempestUtils.ProcessUtil))
        { }
    }
}
