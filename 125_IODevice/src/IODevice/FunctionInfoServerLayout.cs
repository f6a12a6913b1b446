using System;

namespace PRIRORA.IODevice
{
    public abstract class FunctionInfoServerLayout
    {
        internal FunctionInfoServerLayout()
        {
        }

        internal abstract Type EnablePane { get; }

        // Gets the context type for the given String.
        internal abstract Type LoadPage(string name);
    }
}
