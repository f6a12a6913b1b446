/*
 * A composition part that collects every exported CommandBase into one "DEVice" command level,
 * then attaches that level under the bulk I/O command level supplied by IProvidesBulkIoCmdLevel.
 * The commands are added to the level before the level is attached to its parent.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO.Diagnostics.Commands;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.BulkIO.Diagnostics.ServerBootstrapComponents
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class DeviceCommandsComponent : ServerBootstrapComponent
    {
        /// <summary>
        /// Static, so every instance of this component adds commands to the same level object.
        /// </summary>
        private static readonly CmdLevel DeviceCmdLevel = new CmdLevel("DEVice", "Commands relating to bulk I/O devices.");

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="cmdLevel"></param>
        /// <param name="deviceCommands"></param>
        [ImportingConstructor]
        private DeviceCommandsComponent([Import] IProvidesBulkIoCmdLevel cmdLevel, 
                                        [ImportMany] IEnumerable<CommandBase> deviceCommands)
        {
            // Every imported command's Cmd is added, in the order the container supplies them.
            foreach(CommandBase command in deviceCommands)
            {
                DeviceCmdLevel.AddCmd(command.Cmd);
            }
            cmdLevel.CmdLevel.AddCmd(DeviceCmdLevel);
        }
    }
}
