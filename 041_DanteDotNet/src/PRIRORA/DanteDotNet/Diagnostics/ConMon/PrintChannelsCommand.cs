using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using SolteRen.ConMon;
using static PRIRORA.UtilsLib.EnumerableExtensions;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon {
  /// <summary>
  /// Command to print the available ConMon channels.
  /// </summary>
  [Export(typeof(Command))]
  class PrintChannelsCommand : Command {
    /// <summary>
    /// The command name.
    /// </summary>
    public const string CmdName = "PCHannels";

    /// <summary>
    /// Creates a new <see cref="PrintChannelsCommand"/> command.
    /// </summary>
    public PrintChannelsCommand() {
    }

    /// <inheritdoc/>
    public override CmdBase Cmd =>
      new Cmd(
        CmdName,
        "Print valid channel types",
        PrintChannelTypes);

    /// <summary>Prints the available ConMon Channels.</summary>
    public static void PrintChannelTypes() {
      // Lists the ChannelType names space-separated, without quotes.
      Console.WriteLine(
        $"{nameof(ConMon)} channel types: " +
        typeof(ChannelType).GetEnumNames().AsString(
          useQuotes: false,
          delimiter: " "));
    }
  }
}
