/*
 * Abstract ParameterFactoryLookup whose PublishLine property and RebuildServer method both throw
 * NotSupportedException, for any name, unless a subclass overrides them.
 */
using System;
using PRIRORA.IODevice.Control;

namespace PRIRORA.IODevice
{
    internal abstract class PathResolverMethodTree : ParameterFactoryLookup
    {
        protected PathResolverMethodTree()
        {
        }

        internal override Type PublishLine => throw new NotSupportedException();

        internal override Type RebuildServer(string name)
        {
            throw new NotSupportedException();
        }
    }
}
