/*
 * Defines the "RXMONitoring" command level for configuring how monitoring messages are received.
 * The nested FileSettings type is the base and export type for the commands grouped under it.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    class ProcessEventArgs : TemplateToken<ProcessEventArgs.FileSettings>
    {
        public ProcessEventArgs()
        { }

        public override CmdLevel RemoveVector
        {
            get
            {
                return new CmdLevel("RXMONitoring", "Commands that configure the reception of monitoring messages.");
            }
        }

        /// <summary>
        /// Receive-configuration commands derive from this class.
        /// </summary>
        public abstract class FileSettings : Command
        {
            protected FileSettings()
            { }
        }
    }
}
