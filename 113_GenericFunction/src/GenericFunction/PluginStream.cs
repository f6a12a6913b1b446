/*
 * Bool-valued member of a MenuItemDesigner group. It registers with the group on construction and,
 * before passing a value on, asks the group whether the change is allowed.
 */
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace PRIRORA.GenericFunctionLib
{
    public abstract class PluginStream : DiskFactory
    {
        private readonly MenuItemDesigner lockPosition;

        protected PluginStream(MenuItemDesigner childHandler, BoolValueEventArgs sessionPosition)
            : base(sessionPosition)
        {
            lockPosition = childHandler;
            lockPosition.DisconnectServer(this);
        }

        private void CleanCommand()
        {
        }

        internal override void FreeBitmap(ValueEventArgs childHandler)
        {
            bool showInstance;

            // A value that is not a BoolValueEventArgs throws InvalidCastException here.
            BoolValueEventArgs bvea = (BoolValueEventArgs)childHandler;

            AddinLoader gbrxi = GenericGrouping as AddinLoader;

            // When the grouping is an AddinLoader with any references and ChangeNetwork is false,
            // the group is bypassed and the value always passes.
            if( gbrxi != null && gbrxi.CleanReference().Any() && gbrxi.ChangeNetwork == false )
            {
                showInstance = true;
            }
            else
            {
                lockPosition.CloseConfig(this, bvea.BoolValue, out showInstance);
            }

            // A refused value is dropped, and base.FreeBitmap is not called.
            if( showInstance )
            {
                base.FreeBitmap(childHandler);
            }
        }
    }
}
