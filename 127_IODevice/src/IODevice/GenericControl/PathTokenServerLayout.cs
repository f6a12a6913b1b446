/*
 * Abstract base for GroupTableServerLayout implementations. Its EnablePane is not virtual and
 * always throws NotSupportedException.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice.GenericControl
{
    internal abstract class PathTokenServerLayout : GroupTableServerLayout
    {
        protected PathTokenServerLayout()
        {
        }

        public SymbolStreamServerLayout EnablePane(AssignerRegularity assignerAspect, int boundaryState)
        {
            throw new NotSupportedException();
        }
    }
}
