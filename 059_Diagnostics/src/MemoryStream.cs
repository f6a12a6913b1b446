/*
 * Names the property-listing command Show and points it at ProcessUtil.
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    sealed class MemoryStream : GroupContext // Singleton.
    {
        public MemoryStream()
            : base("Show", typeof(ProcessUtil))
        { }
    }
}
