/*
 * Exports a shared MEF command part whose SymbolScope groups the commands this part imports. Once
 * imports are satisfied, each imported command's Cmd is passed to the scope's HideMethod, and
 * BuildCmd returns that same scope. The abstract LiveDanteExpansionCommand lets command classes
 * implement ICommand, but its explicit Cmd throws NotSupportedException.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.LiveDanteExpansion.DualDomain.Diagnostics;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.UtilsLib;

namespace LiveDanteExpansion.DualDomain;

[Export(typeof(IDeviceCommand))]
[PartCreationPolicy(CreationPolicy.Shared)]
internal sealed class LiveDanteExpansionCommands : NodeStreamStubLoader<ICommand>, IDeviceCommand
{
    private readonly SymbolScope scope = new("LiveDanteExpansion", "PRIRORA Live Dante Expansion commands.");

    public ToolbarStream BuildCmd()
    {
        return scope;
    }

    protected override void HandleImportsSatisfied()
    {
        // Base handling runs first; only then does the loop read JoinAndTestStream.
        base.HandleImportsSatisfied();

        foreach (var command in JoinAndTestStream)
        {
            scope.HideMethod(command.Cmd);
        }
    }
}

internal abstract class LiveDanteExpansionCommand : ICommand
{
    protected LiveDanteExpansionCommand() {}

    ToolbarStream ICommand.Cmd => throw new NotSupportedException();
}
