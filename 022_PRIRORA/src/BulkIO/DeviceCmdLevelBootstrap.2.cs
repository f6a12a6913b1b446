/*
 * Builds the DEVice command level at startup: the composition container supplies every exported
 * CommandBase, each command's Cmd is added to the level, and the filled level is then attached
 * beneath the level of the injected bulk I/O provider.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

using PRIRORA.UtilsLib;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.BulkIO.Diagnostics;

namespace BulkIO
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class DeviceCmdLevelBootstrap : ServerBootstrapComponent
    {
        /// <summary>
        /// Static, so this one level object is shared by every instance of the bootstrap class.
        /// </summary>
        private static readonly CmdLevel DeviceCmdLevel = new CmdLevel("DEVice", "Commands relating to bulk I/O devices.");

        [ImportingConstructor]
        private DeviceCmdLevelBootstrap([Import]IProvidesBulkIoCmdLevel cmdLevelProvider, [ImportMany] IEnumerable<CommandBase> commands)
        {
            foreach (var command in commands)
            {
                DeviceCmdLevel.AddCmd(command.Cmd);
            }

            // Attached only after the loop, so the level already holds all imported commands when
            // it becomes reachable.
            cmdLevelProvider.CmdLevel.AddCmd(DeviceCmdLevel);
        }
    }
}
