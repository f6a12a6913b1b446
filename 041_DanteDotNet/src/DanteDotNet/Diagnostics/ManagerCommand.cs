/*
 * Opens a ConMon manager client, disposed when the using block ends, and connects it to the
 * server. If the connection succeeds it may first configure network interfaces from a
 * comma-separated argument, then prints the manager through ManagerPrinter. A failed connection
 * only prints a message.
 */
using System;
using System.Linq;

namespace PRIRORA.DanteDotNet.Diagnostics
{
internal class ManagerCommand : PRIRORA.DanteDotNet.Diagnostics.ConMon.Command
{
	private const string CommandName = "MANager";

	/// <summary>
	/// This static argument is used both in the command definition and, through its Name, in the
	/// lookup inside ManageConMon.
	/// </summary>
	private static readonly PRIRORA.CmdInterp.OptionalArgument ConfigureInterfacesArgument = new PRIRORA.CmdInterp.OptionalArgument("ConfigureInterfaces", "Configure the network interface(s) to use for DAPI; comma-separate in quotes, i.e. \"primary, secondary\".", Array.Empty<object>());

	public override PRIRORA.CmdInterp.CmdBase Cmd
	{
		get
		{
			return new PRIRORA.CmdInterp.Cmd(CommandName, "Interact with the ConMon Manager; provide no args for status.", ManageConMon, new PRIRORA.CmdInterp.Argument[] { ConfigureInterfacesArgument });
		}
	}

	private static void ManageConMon(PRIRORA.CmdInterp.UserArgumentValues args)
	{
		using (PRIRORA.DanteDotNet.ConMon.ConMonManagerClient cMM = PRIRORA.DanteDotNet.DanteAPI.CreateConMonManagerClientInstance())
		{
			// When the connection fails, neither configuration nor printing is attempted.
			if (cMM.ConnectToServer())
			{
				if (args.GetValueForArgument(ConfigureInterfacesArgument.Name, out var commandOutput))
				{
					// Splits on commas, trims each entry and drops empty entries. For example,
					// "primary, , secondary" becomes ["primary", "secondary"].
					string[] interfaces = commandOutput.Split(',').Select((string i) => i.Trim()).Where((string i) => i.Length > 0).ToArray();
					Console.WriteLine("Configuring interfaces to {0}...", PRIRORA.UtilsLib.EnumerableExtensions.AsString<string>((global::System.Collections.Generic.IEnumerable<string>)interfaces, false, true, " ", null, null));
					cMM.ConfigureInterfaces(interfaces);
				}
				// Printing happens on every successful connection, whether or not interfaces were
				// configured, and runs after any configuration call.
				PRIRORA.DanteDotNet.Diagnostics.ConMon.ManagerPrinter.PrintManager(cMM);
			}
			else
			{
				Console.WriteLine("Cannot connect CMM to server.");
			}
		}
	}
}
}
