/*
 * Abstract base whose subclasses turn an IoFamilyProfile into an array of MenuContextServerLayout
 * entries through BuildAddin.
 */
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;

namespace PRIRORA.IODevice
{
    public abstract class ClientResolverServerLayout : StubInfoServerLayout
    {
        public abstract MenuContextServerLayout[] BuildAddin(IoFamilyProfile profile);
    }
}
