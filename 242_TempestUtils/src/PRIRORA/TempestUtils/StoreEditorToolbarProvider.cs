/*
 * Defines a command named "UtilsLibShow" by passing that name and the UtilsLib.ProcessUtil type to
 * the ShowPublicStaticPropertiesCommand base.
 */
using PRIRORA.Diagnostics.Reflection;

namespace PRIRORA.TempestUtils
{
    sealed class StoreEditorToolbarProvider : ShowPublicStaticPropertiesCommand
    {
        public StoreEditorToolbarProvider()
            : base("UtilsLibShow", typeof(UtilsLib.ProcessUtil))
        { }
    }
}
