/*
 * Passes the designer to BitmapLayout with LegacyLoadOnly and the fixed flags false and true.
 */
using PRIRORA.NetworkTypes;


namespace PRIRORA.GenericFunctionLib
{
    public class WindowEventArgs : BitmapLayout
    {
        public WindowEventArgs(IconDesigner deployInline)
            : base(deployInline, PRIRORA.GenericFunctionLib.GenericStorageProjectItemType.LegacyLoadOnly,
                false, true)
        { }
    }
}
