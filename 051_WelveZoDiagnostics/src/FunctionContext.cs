/*
 * Abstract Command base whose BuildCmd getter throws NotSupportedException, so a concrete subclass
 * must override BuildCmd before it can be registered.
 */
using PRIRORA.WelveZo.Diagnostics;
using System;

namespace PRIRORA.WelveZo.Diagnostics
{
    internal abstract class FunctionContext : Command
    {
        protected FunctionContext()
        {
        }

        public override PRIRORA.CmdInterp.ToolbarStream BuildCmd { get { throw new NotSupportedException(); } }
    }
}
