/*
 * Provides the ENVironment command, which prints the TempestDante environment as a one-row table
 * of check marks. MEF builds this class through its private importing constructor and passes in
 * the environment. TempestCommand calls CreateCommand, and running that command calls
 * DisplayEnvironment, which formats the stored environment with the static tabulator.
 */
namespace PRIRORA.TempestDante.Diagnostics {
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteDotNet;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;

[Export]
internal sealed class EnvironmentCommand
{
    [ImportingConstructor]
    private EnvironmentCommand([Import] TempestDanteEnvironment environment)
    {
        tempestDanteEnvironment = environment;
    }

    private readonly TempestDanteEnvironment tempestDanteEnvironment;
    /// <summary>
    /// This is static, so every instance shares it. The "available" column ignores its row and
    /// reads the global DanteAPI.ConMonClientExists, while the other three columns read flags from
    /// the environment.
    /// </summary>
    private static readonly Tabulator<TempestDanteEnvironment> tabulator = new(new ColumnDefinition<TempestDanteEnvironment>("available", static environment => DanteAPI.ConMonClientExists.ToCheckMarkString()),
                                                                               new ColumnDefinition<TempestDanteEnvironment>("metering", static environment => environment.MeteringIsEnabled.ToCheckMarkString()),
                                                                               new ColumnDefinition<TempestDanteEnvironment>("serial", static environment => environment.SerialIsEnabled.ToCheckMarkString()),
                                                                               new ColumnDefinition<TempestDanteEnvironment>("vendor b'cast", static environment => environment.VendorBroadcastIsEnabled.ToCheckMarkString()));
    public CmdBase CreateCommand()
    {
        return new Cmd("ENVironment", "Displays information about the TempestDante environment.", DisplayEnvironment);
    }

    private void DisplayEnvironment()
    {
        // The assertion flags a missing environment, and the check below still prints a message if
        // execution continues past it.
        PriroraAssert.Assert(tempestDanteEnvironment != null, "EnvironmentCommand: m_tempestDanteEnvironment is null");

        if (tempestDanteEnvironment is null) {
            Console.WriteLine("No TempestDante environment.");
        } else {
            // Prints an empty line to put a gap between the prompt output and the table.
            Console.WriteLine();
            // Tabulate works on a sequence of rows, so the single environment is wrapped in a
            // one-element array.
            Console.WriteLine(tabulator.Tabulate(new[] { tempestDanteEnvironment }, false));
        }
    }
}
}
