/*
 * Internal FileTokenServerLayout base whose EnablePane throws NotSupportedException, so LoadPage
 * fails unless a subclass overrides EnablePane.
 */
using System;

namespace PRIRORA.IODevice
{
    internal abstract class ComponentInfoServerLayout : FileTokenServerLayout
    {
        protected ComponentInfoServerLayout()
        {
        }

        protected override GroupEventArgsServerLayout EnablePane(ConnectionTreeServerLayout node, object[] attributes)
        {
            throw new NotSupportedException();
        }
    }
}
