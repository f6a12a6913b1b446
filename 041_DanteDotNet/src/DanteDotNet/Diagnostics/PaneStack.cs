/*
 * Defines the "SEND" command level for commands that send ConMon messages. The nested
 * NetworkService type is the base and export contract under which each send command is registered.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using SolteRen.ConMon;
using SolteRen;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    class PaneStack : TemplateToken<PaneStack.NetworkService>
    {
        public PaneStack()
        { }

        public override CmdLevel RemoveVector
        {
            get
            {
                return new CmdLevel("SEND", "Commands that send ConMon messages.");
            }
        }

        /// <summary>
        /// Send commands derive from this class and export themselves as this type.
        /// </summary>
        public abstract class NetworkService : Command
        {
            protected NetworkService()
            { }
        }
    }
}
