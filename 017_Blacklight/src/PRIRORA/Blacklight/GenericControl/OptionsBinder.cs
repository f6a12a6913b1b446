/*
 * Console commands for inspecting and changing the ports' modes. Each class registers one command
 * on the command level it is given. Each command's handler wraps the work in a try/catch that
 * prints the exception message, so a failure never escapes the command. Two classes list the valid
 * BlacklightPortMode and PhysicalPortMode names, one tabulates state for every controller, two
 * print each primary controller's configured mode, and two Set commands change it. List and Set
 * both number only the GroupDictionary controllers in enumeration order, so an index printed by a
 * list command is the index the matching Set takes.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using blacklightOptions = PRIRORA.Blacklight.GenericControl.BlacklightPortModeHelper;


namespace PRIRORA.Blacklight.GenericControl
{
	/// <summary>
	///     Provides Blacklight ports' information.
	/// </summary>
	internal class StubInfo
	{
		public StubInfo(CmdLevel parentCmdLevel)
		{
			PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
			// The registered handler is the try wrapper, not the listing method itself.
			parentCmdLevel.AddCmd(new Cmd("LiStModes", "List all entries of enum BlacklightPortMode.", TryListBlacklightPortModeEntries));
		}

		private static void TryListBlacklightPortModeEntries(UserArgumentValues args)
		{
			try
			{
				ListBlacklightPortModeEntries(args);
			}
			catch (Exception exception)
			{
				// Only the message is printed; the command then returns normally.
				Console.WriteLine(@"Encountered an error listing all entries of enum BlacklightPortMode: {0}", exception.Message);
			}
		}

		/// <summary>
		/// Accepts and ignores the command arguments and runs the parameterless overload.
		/// </summary>
		public static void ListBlacklightPortModeEntries(UserArgumentValues args)
		{
			ListBlacklightPortModeEntries();
		}

		public static void ListBlacklightPortModeEntries()
		{
			// The listed text comes entirely from the mode helper's display method.
			Console.WriteLine(@"BlacklightPortMode enum entries: " + blacklightOptions.DisplayValidConfiguredBlacklightPortModes());
		}
	}

	/// <summary>
	///     Provides Blacklight ports' information.
	/// </summary>
	internal class ConnectionStack
	{
		/// <summary>
		///     Build session's own command structure.
		/// </summary>
		public ConnectionStack(CmdLevel parentCmdLevel, IEnumerable<DeploymentSet> controllers)
		{
			PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
			// ToArray takes a snapshot here, so later changes to the source sequence are not
			// listed. The other command classes keep the sequence and enumerate it again on each
			// call.
			m_controllers = controllers.ToArray();
			parentCmdLevel.AddCmd(new Cmd("LiStPorts", "List information about all blacklight ports.", ListBlacklightPortsInformation));
		}

		#region Private Members

		private readonly DeploymentSet[] m_controllers;

		#region Property Reader for Tabulation (delegates)
		/// <summary>
		/// The table layout is static and shared by all instances. Each column reads through the
		/// BlacklightPortDriver property, which asserts that the driver is non-null.
		/// </summary>
		private static readonly Tabulator<DeploymentSet> s_tabulator = new Tabulator<DeploymentSet>(
			new ColumnDefinition<DeploymentSet>("Name", item => item.BlacklightPortDriver.SystemName),
			new ColumnDefinition<DeploymentSet>("Is Fitted", item => item.BlacklightPortDriver.IsFitted),
			new ColumnDefinition<DeploymentSet>("Lock Status", item => item.BlacklightPortDriver.LockStatus),
			new ColumnDefinition<DeploymentSet>("Is Active", item => item.BlacklightPortDriver.IsActive));
		#endregion

		void ListBlacklightPortsInformation(UserArgumentValues args)
		{
			// Every controller in the snapshot is listed, primary or not.
			Console.WriteLine(s_tabulator.Tabulate(m_controllers, false));
		}

		#endregion
	}

	/// <summary>
	///     Provides Blacklight ports' information.
	/// </summary>
	internal class ResourceContext
	{
		/// <summary>
		///     Build session's own command structure.
		/// </summary>
		public ResourceContext(CmdLevel parentCmdLevel, IEnumerable<DeploymentSet> controllers)
		{
			PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
			// The sequence is stored as given and enumerated again on each command, so the current
			// contents are listed.
			m_controllers = controllers;
			parentCmdLevel.AddCmd(new Cmd("LiSt", "List the Configured BlacklightPortMode for all blacklight ports.", TryListConfiguredBlacklightPortModeOnAllBlacklights));
		}

		#region Private Members

		private readonly IEnumerable<DeploymentSet> m_controllers;

		private void TryListConfiguredBlacklightPortModeOnAllBlacklights(UserArgumentValues args)
		{
			try
			{
				ListConfiguredBlacklightPortModeOnAllBlacklights(args);
			}
			catch (Exception exception)
			{
				Console.WriteLine(@"Encountered an error listing configuration of blacklight drivers' configured BlacklightPortMode: {0}", exception.Message);
			}
		}

		/// <summary>
		///     List the configured BlacklightPortMode.
		/// </summary>
		public void ListConfiguredBlacklightPortModeOnAllBlacklights(UserArgumentValues args)
		{
			// The printed index counts only primary controllers, as does the index the Set
			// command expects.
			var portControllerConfiguration = 0;
			// The keys run 0, 1, 2 and so on. For example, controllers [GroupDictionary,
			// OutlineDesigner, GroupDictionary] give keys 0 and 1, and the OutlineDesigner is
			// skipped.
			var map = new Dictionary<int, BlacklightPortMode>();
			foreach (var controller in m_controllers.Where(fromBroadcastBlacklightGroup))
			{
				// The filter passes only GroupDictionary instances, and their base is built with a
				// PrimaryBlacklightPortDriver, so the cast matches.
				var portController = (PrimaryBlacklightPortDriver)controller.BlacklightPortDriver; //cast to PrimaryBlacklightPortDriver to use ConfiguredBlacklightPortMode.
				var type = portController.ConfiguredBlacklightPortMode.BlacklightPortMode;
				// The post-increment gives each entry a new key, so Add never meets a duplicate.
				map.Add(portControllerConfiguration++, type);
			}
			ListConfiguredBlacklightPortModeOnAllBlacklights(map);
		}

		/// <summary>
		/// Prints one line per entry of whatever map it is given, so it can be called directly with
		/// any index and mode pairs.
		/// </summary>
		public void ListConfiguredBlacklightPortModeOnAllBlacklights(Dictionary<int, BlacklightPortMode> blacklightPortModeConfigurations)
		{
			foreach (var blacklightPortControllerConfiguration in blacklightPortModeConfigurations.Keys)
			{
				var blacklightPortMode = blacklightPortModeConfigurations[blacklightPortControllerConfiguration];
				Console.WriteLine(string.Format(@"BlacklightPortController at index {0} has Configured BlacklightPortMode: {1}", blacklightPortControllerConfiguration, blacklightPortMode));
			}
		}

		/// <summary>
		/// The same test selects the controllers that the Set commands' GetPortController indexes.
		/// </summary>
		private static bool fromBroadcastBlacklightGroup(DeploymentSet x)
		{
			return x is GroupDictionary;
		}

		#endregion
	}

	/// <summary>
	///     Provides Blacklight ports' information.
	/// </summary>
	internal class VectorInvoker
	{
		/// <summary>
		///     Build session's own command structure.
		/// </summary>
		public VectorInvoker(CmdLevel parentCmdLevel, IEnumerable<DeploymentSet> controllers)
		{
			PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
			// The sequence is kept and enumerated again on each command.
			m_controllers = controllers;
			parentCmdLevel.AddCmd(new Cmd("LiSt", "List the Configured PhysicalPortMode for all blacklight ports.", TryListConfiguredPhysicalPortModeOnAllBlacklights));
		}

		#region Private Members

		private readonly IEnumerable<DeploymentSet> m_controllers;

		private void TryListConfiguredPhysicalPortModeOnAllBlacklights(UserArgumentValues args)
		{
			try
			{
				ListConfiguredPhysicalPortModeOnAllBlacklights(args);
			}
			catch (Exception exception)
			{
				Console.WriteLine(@"Encountered an error listing configuration of blacklight drivers' configured PhysicalPortMode: {0}", exception.Message);
			}
		}

		/// <summary>
		///     List the configured PhysicalPortMode.
		/// </summary>
		public void ListConfiguredPhysicalPortModeOnAllBlacklights(UserArgumentValues args)
		{
			// The printed index counts only primary controllers, as does the Set command's
			// index.
			var portControllerConfiguration = 0;
			// Numbering works as in the BlacklightPortMode listing: 0 upward over GroupDictionary
			// controllers only.
			var map = new Dictionary<int, PhysicalPortMode>();
			foreach (var controller in m_controllers.Where(fromBroadcastBlacklightGroup))
			{
				var portController = (PrimaryBlacklightPortDriver)controller.BlacklightPortDriver; //cast to PrimaryBlacklightPortDriver to use PhysicalPortMode.
				// Reads the mode value held inside the driver's PhysicalPortMode property.
				var type = portController.PhysicalPortMode.PhysicalPortMode;
				map.Add(portControllerConfiguration++, type);
			}
			ListConfiguredPhysicalPortModeOnAllBlacklights(map);
		}

		public void ListConfiguredPhysicalPortModeOnAllBlacklights(Dictionary<int, PhysicalPortMode> physicalPortMaps)
		{
			// One line is printed per entry, in the order the dictionary enumerates its keys.
			foreach (var blacklightPortControllerPhysicalPort in physicalPortMaps.Keys)
			{
				var physicalPort = physicalPortMaps[blacklightPortControllerPhysicalPort];
				Console.WriteLine(string.Format(@"BlacklightPortController at index {0} has Configured PhysicalPortMode: {1}", blacklightPortControllerPhysicalPort, physicalPort));
			}
		}

		private static bool fromBroadcastBlacklightGroup(DeploymentSet x)
		{
			// Must stay the same as the filter in the PhysicalPortMode Set command, or the indices
			// printed here and the ones it takes would differ.
			return x is GroupDictionary;
		}

		#endregion
	}


	/// <summary>
	///     Provides Blacklight ports' information.
	/// </summary>
	internal class OptionsService
	{
		public OptionsService(CmdLevel parentCmdLevel)
		{
			PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
			// The handler is the try wrapper, so errors from the helper are printed rather than
			// thrown.
			parentCmdLevel.AddCmd(new Cmd("LiStModes", "List all entries of enum PhysicalPortMode.", TryListPhysicalPortModeEntries));
		}

		private static void TryListPhysicalPortModeEntries(UserArgumentValues args)
		{
			try
			{
				ListPhysicalPortModeEntries(args);
			}
			catch (Exception exception)
			{
				Console.WriteLine(@"Encountered an error listing all entries of enum PhysicalPortModes: {0}", exception.Message);
			}
		}

		/// <summary>
		/// Accepts and ignores the command arguments.
		/// </summary>
		public static void ListPhysicalPortModeEntries(UserArgumentValues args)
		{
			ListPhysicalPortModeEntries();
		}

		public static void ListPhysicalPortModeEntries()
		{
			// The text comes from the helper's list of valid physical port modes.
			Console.WriteLine(@"Valid PhysicalPortMode enum entries: " + blacklightOptions.DisplayValidPhysicalPortModes());
		}
	}

	/// <summary>
	///     Set a blacklight port's configured BlacklightPortMode.
	/// </summary>
	internal class PageList
	{
		#region Properties

		/// <summary>
		/// Kept as given and enumerated again on every Set, so the index refers to the current
		/// contents.
		/// </summary>
		private readonly IEnumerable<DeploymentSet> m_controllers;

		#endregion

		/// <summary>
		///     Build CmdLevel tree
		/// </summary>
		/// <param name="parentCmdLevel"> Parent command level. </param>
		/// <param name="controllers"> Blacklight ports. </param>
		public PageList(CmdLevel parentCmdLevel, IEnumerable<DeploymentSet> controllers)
		{
			PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
			m_controllers = controllers;
			// The help text lists the modes that are valid now; SetBlacklightPortMode checks the
			// valid list again on every call.
			var modeNames = blacklightOptions.DisplayValidConfiguredBlacklightPortModes();
			var args = new Argument[]
			           {
				           new MandatoryArgument("index", "BlacklightPortController index in collection of all available BlacklightPortControllers."),
				           new MandatoryArgument("mode", "Configured BlacklightPortMode to set from one of the following valid BlacklightPortModes: " + modeNames + ".")
			           };
			// Both arguments are mandatory; the handler is the try wrapper.
			var cmd = new Cmd("Set", "Set the Configured BlacklightPortMode for the BlacklightPortController at specified index.", TrySetBlacklightPortMode, args);
			parentCmdLevel.AddCmd(cmd);
		}

		/// <summary>
		///     Exception wrapper for Set BlacklightPortMode.
		/// </summary>
		/// <param name="args"> Command arguments. </param>
		void TrySetBlacklightPortMode(UserArgumentValues args)
		{
			try
			{
				SetBlacklightPortMode(args);
			}
			catch (Exception exception)
			{
				// Only the exception message is shown; nothing is changed when the error happens
				// before the mode is assigned.
				Console.WriteLine(@"Encountered an error setting Configured BlacklightPortMode: {0}", exception.Message);
			}
		}

		/// <summary>
		///     Set Blacklight Configured BlacklightPortMode.
		/// </summary>
		public void SetBlacklightPortMode(UserArgumentValues args)
		{
			//get arguments.
			int index;
			// The index is read as an Int32 and the mode is parsed into the BlacklightPortMode
			// enum.
			args.GetInt32ValueForArgument("index", out index);
			BlacklightPortMode blacklightPortMode;
			args.GetEnumValueForArgument("mode", out blacklightPortMode);

			// The index counts over primary controllers only, as the list command does.
			DeploymentSet portController = GetPortController(index);
			// GetPortController has already printed why the index failed.
			if (portController == null)
			{
				return;
			}

			// For example, a mode that parses as an enum entry but is not in the current valid
			// list is rejected with a message, and the port is left unchanged.
			if (!blacklightOptions.ValidConfiguredBlacklightPortModes().Contains(blacklightPortMode))
			{
				Console.WriteLine(string.Format(@"BlacklightPortMode: {0} is not currently valid.", blacklightPortMode));
				return;
			}

			// Only primary controllers are returned by GetPortController.
			var broadcastBlacklightController = portController as GroupDictionary;
			// The cast to GroupDictionary and then to PrimaryBlacklightPortDriver matches the type
			// that GetPortController filters for.
			if (broadcastBlacklightController != null)
			{
				((PrimaryBlacklightPortDriver)(broadcastBlacklightController.BlacklightPortDriver)).ConfiguredBlacklightPortMode.BlacklightPortMode = blacklightPortMode;
				// Echoes the index as typed, which counts only primary controllers.
				Console.WriteLine(string.Format(@"Updating BlacklightPortController at index {0} to BlacklightPortMode.{1}", index, blacklightPortMode));
			}
		}

		DeploymentSet GetPortController(int index)
		{
			DeploymentSet controller;
			try
			{
				// ElementAt throws ArgumentOutOfRangeException for a negative index or one past
				// the end, and that exception is caught here. For example, with two primary
				// controllers, index 2 prints the message and returns null.
				controller = m_controllers.Where(x => x is GroupDictionary).ElementAt(index);
			}
			catch (ArgumentOutOfRangeException)
			{
				controller = null;
				Console.WriteLine(string.Format(@"BlacklightPortController at index {0} does not exist.", index));
			}
			return controller;
		}

	}

	/// <summary>
	///     Set a blacklight port's configured PhysicalPortMode.
	/// </summary>
	internal class DockingPaneEventArgs
	{
		#region Properties

		private readonly IEnumerable<DeploymentSet> m_controllers;

		#endregion

		/// <summary>
		///     Build CmdLevel tree
		/// </summary>
		/// <param name="parentCmdLevel"> Parent command level. </param>
		/// <param name="controllers"> Blacklight ports. </param>
		public DockingPaneEventArgs(CmdLevel parentCmdLevel, IEnumerable<DeploymentSet> controllers)
		{
			PriroraAssert.Assert(parentCmdLevel != null, "parentCmdLevel != null");
			m_controllers = controllers;
			// The mode names are read once for the help text; SetPhysicalPortMode checks the
			// current valid list on every call.
			var modeNames = blacklightOptions.DisplayValidPhysicalPortModes();
			var args = new Argument[]
			           {
				           new MandatoryArgument("index", "BlacklightPortController index in collection of all available BlacklightPortControllers."),
				           new MandatoryArgument("mode", "Configured PhysicalPortMode to set from one of the following valid PhysicalPortModes: " + modeNames + ".")
			           };
			// Registered as "Set", with mandatory index and mode arguments, through the try
			// wrapper.
			var cmd = new Cmd("Set", "Set the Configured PhysicalPortMode for the BlacklightPortController at specified index.", TrySetPhysicalPortMode, args);
			parentCmdLevel.AddCmd(cmd);
		}

		/// <summary>
		///     Exception wrapper for Set PhysicalPortMode.
		/// </summary>
		/// <param name="args"> Command arguments. </param>
		void TrySetPhysicalPortMode(UserArgumentValues args)
		{
			try
			{
				SetPhysicalPortMode(args);
			}
			catch (Exception exception)
			{
				Console.WriteLine(@"Encountered an error setting Configured PhysicalPortMode: {0}", exception.Message);
			}
		}

		/// <summary>
		///     Set Blacklight Configured PhysicalPortMode.
		/// </summary>
		public void SetPhysicalPortMode(UserArgumentValues args)
		{
			//get arguments.
			int index;
			// Arguments are read through out parameters, the mode as a PhysicalPortMode enum
			// value.
			args.GetInt32ValueForArgument("index", out index);
			PhysicalPortMode physicalPortMode;
			args.GetEnumValueForArgument("mode", out physicalPortMode);

			// The index counts over primary controllers only, as the list command does.
			DeploymentSet portController = GetPortController(index);
			// A null result means GetPortController has already printed that the index does not
			// exist.
			if (portController == null)
			{
				return;
			}

			// Enum entries outside the currently valid set are refused with a message.
			if (!blacklightOptions.ValidPhysicalPortModes().Contains(physicalPortMode))
			{
				Console.WriteLine(string.Format(@"PhysicalPortMode: {0} is not currently valid.", physicalPortMode));
				return;
			}

			// Only primary controllers are returned by GetPortController.
			var broadcastBlacklightController = portController as GroupDictionary;
			// Assigns through the driver's PhysicalPortMode property and then confirms on the
			// console.
			if (broadcastBlacklightController != null)
			{
				((PrimaryBlacklightPortDriver)(broadcastBlacklightController.BlacklightPortDriver)).PhysicalPortMode.PhysicalPortMode = physicalPortMode;
				Console.WriteLine(string.Format(@"Updating BlacklightPortController at index {0} to PhysicalPortMode.{1}", index, physicalPortMode));
			}
		}

		DeploymentSet GetPortController(int index)
		{
			DeploymentSet controller;
			try
			{
				// Same filter and out-of-range handling as the BlacklightPortMode Set command, so
				// both count the same primary controllers.
				controller = m_controllers.Where(x => x is GroupDictionary).ElementAt(index);
			}
			catch (ArgumentOutOfRangeException)
			{
				controller = null;
				Console.WriteLine(string.Format(@"BlacklightPortController at index {0} does not exist.", index));
			}
			return controller;
		}

	}
}
