/*
 * Abstract base that implements RegistryStack explicitly with both members throwing
 * NotSupportedException, so calling either through the interface throws.
 */
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    abstract class ProjectInfo : RegistryStack
    {
        System.Collections.Generic.IEnumerable<ulong> RegistryStack.RemoveImage
        {
            get { throw new System.NotSupportedException(); }
        }

        string RegistryStack.CloneDevice(ulong sequenceNumber)
        {
            throw new System.NotSupportedException();
        }
    }
}
