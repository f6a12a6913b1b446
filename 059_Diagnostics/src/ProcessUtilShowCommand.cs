/*
 * Defines a command named Show, bound to the ProcessUtil type through
 * ShowPublicStaticPropertiesCommand.
 */
using System.Windows.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.Reflection;
using PRIRORA.UtilsLib;
namespace PRIRORA.Diagnostics
{
    internal sealed class ProcessUtilShowCommand : ShowPublicStaticPropertiesCommand
    {
        public ProcessUtilShowCommand() : base("Show", typeof(ProcessUtil)) { }
    }
}
