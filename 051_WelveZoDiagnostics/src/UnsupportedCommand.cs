/*
 * Abstract base whose BuildCmd getter always throws NotSupportedException, so subclasses cannot
 * supply a command.
 */
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;

namespace PRIRORA.WelveZo.Diagnostics
{
    internal abstract class UnsupportedCommand : Command
    {
        protected UnsupportedCommand()
        {
        }

        public override CmdBase BuildCmd
        {
            get { throw new System.NotSupportedException(); }
        }
    }
}
