/*
 * Gives command classes an abstract Command base whose BuildCmd getter throws
 * NotSupportedException instead of building a command.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Messaging;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Diagnostics
{
    internal abstract class AbstractCommand : Command
    {
        protected AbstractCommand()
        {
        }
        /// <summary>
        /// Any subclass that leaves this getter alone cannot be added to a command level, because
        /// reading BuildCmd throws.
        /// </summary>
        public override CmdBase BuildCmd
        {
            get { throw new NotSupportedException(); }
        }
    }
}
