/*
 * Internal FunctionInfoServerLayout base whose EnablePane getter and LoadPage both throw
 * NotSupportedException; only subclasses that override them return usable results.
 */
using System;

namespace PRIRORA.IODevice
{
    internal abstract class WindowLayoutServerLayout : FunctionInfoServerLayout
    {
        // Constructs a new instance of the Command.
        protected WindowLayoutServerLayout()
        {
        }

        internal override Type EnablePane
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        internal override Type LoadPage(string name)
        {
            throw new NotSupportedException();
        }
    }
}
