/*
 * Abstract command base whose BuildCmd always throws NotSupportedException unless a derived type
 * overrides it.
 */
namespace PRIRORA.WelveZo.Diagnostics
{
    using System;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;

    internal abstract class IconSerializerMethodTree : Command
    {
        protected IconSerializerMethodTree()
        {
        }

        public override CmdBase BuildCmd => throw new NotSupportedException();
    }
}
