using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.CmdInterp;

#pragma warning disable 1591

namespace Blacklight.GenericControl
{
    /* This class is responsible for integrating the self-discovery of all blacklight device-appropriate commands
     * with our command interpreter framework. */
    [Export(typeof(IServerBootstrapComponent))]
    internal class BlacklightDeviceInitializer : ServerBootstrapComponent
    {
        /* This is the root command level for the application. We could import this in its discovered form, 
         * below, but that feels a bit dirty to me, so we explicitly import the root command level here
         * and use our inter-component contracts to coordinate between components instead. */
        [ImportingConstructor]
        BlacklightDeviceInitializer([Import] IProvidesBlacklightCmdLevel blacklightCmdLevel, 
                [ImportMany] IEnumerable<IBlacklightDiagnostic> blacklightDiagnostics)
        {
            // Every diagnostic found through composition is attached to the one Blacklight command
            // level provided by its owning component.
            var cmdLevel = blacklightCmdLevel.CmdLevel;
            // Composition gives no fixed order for the imported diagnostics, and an empty set
            // simply adds no commands.
            foreach (var cmd in blacklightDiagnostics)
            {
                cmdLevel.AddCmd(cmd.Cmd);
            }
        }
    }
}

#pragma warning restore 1591
