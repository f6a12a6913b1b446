/*
 * Supplies the "Show" command that lists the public static properties of ProcessUtil.
 */
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    internal sealed class SelectionService : WindowDictionary
    {
        public SelectionService()
            : base("Show", typeof(ProcessUtil))
        {
        }
    }
}
