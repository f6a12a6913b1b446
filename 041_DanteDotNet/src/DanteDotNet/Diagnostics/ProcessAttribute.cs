/*
 * Defines the "Devices" console command, exported for composition, which prints details of known
 * routing devices. Devices are first gathered from RoutingDevice.All and narrowed by the optional
 * name filter. Then each switch present runs its own printer in a fixed order, all receiving the
 * verbose flag. A summary printer runs only when no section switch was given.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics {

	[Export(typeof(Command))]
	sealed class ProcessAttribute : Command {

		public override Cmd Cmd {
			get {
				// A fresh Cmd is built on every read, bound to ReduceDomain with the name filter
				// and all switches.
				return new Cmd("Devices", "Print information about all devices to which connections have been opened.", ReduceDomain, ProcessAttribute.urlInstance, ProcessAttribute.generatorCache, ProcessAttribute.lastUri, ProcessAttribute.childSession, ProcessAttribute.rootGenerator, ProcessAttribute.currentNode, ProcessAttribute.variableToken, ProcessAttribute.activeCancel, ProcessAttribute.uriInitialized);
			}
		}

		static readonly Argument urlInstance = new OptionalArgument("name", "Partial name filter.");
		static readonly Argument generatorCache = new SwitchArgument('t', "TX", "Print information about the device's TX channels.");
		static readonly Argument lastUri = new SwitchArgument('r', "RX", "Print information about the device's RX channels.");
		static readonly Argument childSession = new SwitchArgument('c', "connections", "Print information about the device's network connections to the local host and its adapters.");
		static readonly Argument rootGenerator = new SwitchArgument('s', "samplerate", "Print information about each device's sample rate status.");
		static readonly Argument currentNode = new SwitchArgument('m', "manf", "Print information about each device's manufacturer versions status.");
		static readonly Argument variableToken = new SwitchArgument('l', "vlan", "Print information about each device's switch VLAN configuration.");
		static readonly Argument activeCancel = new SwitchArgument('v', "verbose", "Print verbose information instead of summaries.");
		static readonly Argument uriInitialized = new SwitchArgument('q', "query", "Print Query-Status information for each device.");

		/// <summary>
		/// With no matching devices it stops after one message. Several switches print several
		/// sections, one after another.
		/// </summary>
		private void ReduceDomain(UserArgumentValues sortedFiles) {
			var namespaceContext = DetachDisk(sortedFiles);

			if (0 == namespaceContext.Length) {
				System.Console.WriteLine("No devices.");
				return;
			}

			System.Console.WriteLine("Number of devices: " + namespaceContext.Length);
			System.Console.WriteLine();

			// Records whether any section switch ran, so the default summary is skipped.
			bool sortedChannel = false;
			bool startTime = sortedFiles.ArgumentIsPresent(activeCancel.Name);

			if (sortedFiles.ArgumentIsPresent(generatorCache.Name)) {
				TxChannelsPrinter.Print(namespaceContext, startTime);
				sortedChannel = true;
			}

			if (sortedFiles.ArgumentIsPresent(lastUri.Name)) {
				RxChannelsPrinter.Print(namespaceContext, startTime);
				sortedChannel = true;
			}

			if (sortedFiles.ArgumentIsPresent(childSession.Name)) {
				DeviceConnectionsPrinter.Print(namespaceContext, startTime);
				sortedChannel = true;
			}

			if (sortedFiles.ArgumentIsPresent(rootGenerator.Name)) {
				GroupScope.LoadEditor(namespaceContext, startTime);
				sortedChannel = true;
			}

			if (sortedFiles.ArgumentIsPresent(currentNode.Name)) {
				ActivatorTable.CopyResource(namespaceContext, startTime);
				sortedChannel = true;
			}

			if (sortedFiles.ArgumentIsPresent(variableToken.Name)) {
				DomainInfo.JoinDirectory(namespaceContext, startTime);
				sortedChannel = true;
			}

			if (sortedFiles.ArgumentIsPresent(uriInitialized.Name)) {
				ActionSerializer.JoinDirectory(namespaceContext, startTime);
				sortedChannel = true;
			}

			if (sortedChannel) {
				return;
			}

			// Reached only when no section switch was present; verbose still applies.
			PartitionFactory.CopyResource(namespaceContext, startTime);
		}

		/// <summary>
		/// Without a name argument every device is returned; with one, the match is a
		/// case-sensitive substring test on either Name or ActualName, so "Mix" matches "Mixer-1"
		/// but not "mixer-1".
		/// </summary>
		public static RoutingDevice[] DetachDisk(UserArgumentValues sortedFiles) {
			var previousName = new BookmarkAttribute();

			var sortedExpiresAt = RoutingDevice.All.AsEnumerable();

			// The filter text is written straight into the predicate object's field, so the Where
			// call below sees it.
			if (sortedFiles.GetValueForArgument(urlInstance.Name, out previousName.previousKeywords)) {
				sortedExpiresAt = sortedExpiresAt.Where(previousName.JoinDirectory);
			}

			return sortedExpiresAt.ToArray();
		}

		/// <summary>
		/// Holds the filter text so the filtering method can be passed to Where as a predicate.
		/// </summary>
		sealed class BookmarkAttribute {
			public string previousKeywords;

			internal bool JoinDirectory(RoutingDevice routingDevice) {
				return routingDevice.Names.Name.Contains(this.previousKeywords) || routingDevice.Names.ActualName.Contains(this.previousKeywords);
			}
		}
	}
}
