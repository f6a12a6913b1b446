/*
 * Implements the exported "Devices" console command, which prints tables about the open routing
 * devices. Run first narrows the device list through DetachComponent's optional name filter, then
 * prints one table for each switch given (TX, RX, connections, sample rate, manufacturer
 * versions), in that order, passing the shared verbose flag to every printer. When no switch is
 * given, it prints the table from ServerQueue.EditProcess instead. The static argument fields are
 * shared by the command definition and by Run, which looks up their values by each argument's
 * Name.
 */
using System;
using System.Collections.Generic;
using static System.Console;
using System.Linq;

using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;

using SolteRen.ConMon;
using SolteRen.Routing;

using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteDotNet.Diagnostics.Routing;


namespace PRIRORA.DanteDotNet.Diagnostics
{

[Export(typeof(Command))]
#pragma warning disable RCS1102 // Make class static.
internal sealed class BookmarkOptions : Command
#pragma warning restore RCS1102
{


	/// <summary>
	/// Optional positional value. When given, only devices whose names contain it are kept by
	/// DetachComponent.
	/// </summary>
	private static readonly Argument nameArg = new OptionalArgument 
		(name: "name", description: "Partial name filter.");

	private static readonly Argument txArg = new SwitchArgument 
		(shortName: 't', longName: "TX", description: "Print information about the device's TX channels.");
	
	private static readonly Argument rxArg = new SwitchArgument 
		(shortName: 'r', longName: "RX", description: "Print information about the device's RX channels.");
	
	private static readonly Argument connectionsArg = new SwitchArgument 
		(shortName: 'c', longName: "connections", description: "Print information about the device's network connections to the local host and its adapters.");
	
	private static readonly Argument sampleRateArg = new SwitchArgument 
		(shortName: 's', longName: "samplerate", description: "Print information about each device's sample rate status.");
	
	private static readonly Argument manfArg = new SwitchArgument 
		(shortName: 'm', longName: "manf", description: "Print information about each device's manufacturer versions status.");

	private static readonly Argument verboseArg = new SwitchArgument 
		(shortName: 'v', longName: "verbose", description: "Print verbose information instead of summaries.");


/// <summary>
/// Expression-bodied, so each read builds a new Cmd, though all of them share the same static
/// Argument instances.
/// </summary>
public override Cmd Cmd =>
	new 
	(
		name					: "Devices", 
		description				: "Print information about all devices to which connections have been opened.", 
		cmdArgsDelegate	: Run,
		arguments				: 
			new Argument [] 
			{
					nameArg,

					txArg,
					rxArg,
					connectionsArg,
					sampleRateArg,
					manfArg,
					verboseArg,
			}
	);


private void Run (UserArgumentValues args)
{
	// Filtering comes before the count, so "Number of devices" reports only the devices that match
	// the name filter.
	RoutingDevice [] allDevices = DetachComponent (args);

	if (allDevices.Length == 0)
	{
		WriteLine ("No devices.");
		return;
	}

	WriteLine ("Number of devices: " + allDevices.Length);
	WriteLine();

	// Set by every switch branch below, so the default table is printed only when no switch was
	// given.
	bool printedSomething = false;

	// Verbose only changes how much each table shows. On its own it does not count as a switch, so
	// "-v" alone still prints the default table in verbose form.
	bool printVerbose = args.ArgumentIsPresent (verboseArg.Name);

	if (args.ArgumentIsPresent (txArg.Name))
	{
		TxChannelsPrinter.Print (allDevices, printVerbose);
		printedSomething = true;
	}

	if (args.ArgumentIsPresent (rxArg.Name))
	{
		RxChannelsPrinter.Print (allDevices, printVerbose);
		printedSomething = true;
	}

	if (args.ArgumentIsPresent (connectionsArg.Name))
	{
		DeviceConnectionsPrinter.Print (allDevices, printVerbose);
		printedSomething = true;
	}

	if (args.ArgumentIsPresent (sampleRateArg.Name))
	{
		QueueResolver.SearchStream (allDevices, printVerbose);
		printedSomething = true;
	}

	if (args.ArgumentIsPresent (manfArg.Name))
	{
		StreamScope.ChangeNode (allDevices, printVerbose);
		printedSomething = true;
	}

	// Any switch printed already, so the default table is skipped.
	if (printedSomething)
		return;

	ServerQueue.EditProcess (allDevices, printVerbose);
}


/// <summary>
/// Returns every device from RoutingDevice.All, or with a name filter only those whose Name or
/// ActualName contains the filter as an ordinal, case-sensitive substring. For example, "mix" keeps
/// "mixer-1" but not "Mixer-1". An empty result makes Run print "No devices.".
/// </summary>
public static RoutingDevice [] DetachComponent (UserArgumentValues args)
{
	RoutingDevice [] allDevices = RoutingDevice.All;

	IEnumerable<RoutingDevice> rval = allDevices.AsEnumerable();

	if (args.GetValueForArgument (nameArg.Name, out string name))
		rval = rval.Where (d => d.Names.Name.Contains (name)  ||  d.Names.ActualName.Contains (name));

	// Materialises the lazy Where so the filter runs once and Run can use Length.
	return rval.ToArray();
}


}

}
