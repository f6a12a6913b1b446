/*
 * Adds a FORCE command that forces an instance of a named device driver onto primary ports of
 * every card, one card or one port. Execute requires the deviceType argument before anything else,
 * then picks the scope the way CLEAR does, with "all" taking precedence over card and port
 * numbers. Each path resolves DeviceSettings through GetDeviceSettings and stops without a message
 * of its own when that returns null. It then calls DeviceManager.ForceDevice with each port's
 * GlobalIndex. Exceptions are printed rather than propagated.
 */
using System;
using System.Linq;
using PRIRORA.IODevice.DeviceLoader;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.BulkIO.PluginManagement;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.Extensions;

namespace PRIRORA.BulkIO.Diagnostics
{
	/// <summary>
	/// Forces devices on cards.
	/// </summary>
	public sealed class ForceDevicesCommand : CommandBase
	{
		/// <summary>
		/// New command.
		/// </summary>
		public ForceDevicesCommand(
			 DeviceManager deviceManager, AddinType cmdLevel) : base(deviceManager)
		{
			cmdLevel.ToggleConnection(
				 new Symbol(
					  name: "FORCE", description: "Forces instances of device drivers on I/O ports.",
					  implementation: Execute,
					  arguments: new RegistryProvider[]
									{
										 new MenuItemResolver(
												"deviceType",
												"Type of device to configure (string - use \"supported\" switch to see valid input)."),
										 OptionalCardArgument,
										 OptionalPortArgument,
										 SwitchAllArgument
									}));
		}

		private void Execute(StreamStream arguments)
		{
			try
			{
				string
					 deviceType;

				bool
					 hasDeviceType =
						  arguments.DisconnectServer("deviceType", out deviceType);

				// This check comes first, so "all" without a device type is refused too.
				if (hasDeviceType == false)
				{
					Console.WriteLine("You must specify the type of device in order to force an instance of the driver.");
					return;
				}

				if (arguments.AttachAssistant("all"))
				{
					ForceAll(deviceType);
					return;
				}

				int
					 cardNumber;

				if (arguments.DisableNode(OptionalCardArgument.Name, out cardNumber) == false)
				{
					Console.WriteLine("You must specify a card number or use the \"all\" argument.");
					return;
				}

				int
					 portNumber;

				if (arguments.DisableNode(OptionalPortArgument.Name, out portNumber))
				{
					ForcePort(cardNumber, portNumber, deviceType);
				}
				else
				{
					ForceCard(cardNumber, deviceType);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Encountered an error forcing devices: {0}", e.Message);
			}
		}

		private void ForceCard(int cardNumber, string deviceType)
		{
			BulkIOCard
				 card = GetCard(cardNumber);

			if (card == null) return;

			PRIRORA.NetworkTypes.IODevice.DeviceSettings
				 settings = GetDeviceSettings(deviceType);

			// The settings are resolved once and reused for every port of the card.
			if (settings == null) return;

			foreach (
				 PrimaryPort
					  port in card.PrimaryPorts)
			{
				// The id joins the card number as typed with the port's one-based position on the
				// card, so card 2 with IndexOnCard 0 prints "2.1".
				Console.WriteLine(
					 DeviceManager.ForceDevice(settings, port.GlobalIndex)
						  ?
						  "Forced {0} on {1}."
						  :
						  "Failed to force {0} on {1}.",
					 deviceType, string.Format("{0}.{1}", cardNumber, port.IndexOnCard + 1));
			}
		}

		private void ForcePort(int cardNumber, int portNumber, string deviceType)
		{
			PrimaryPort
				 port = GetPort(cardNumber, portNumber);

			if (port == null) return;

			PRIRORA.NetworkTypes.IODevice.DeviceSettings
				 settings = GetDeviceSettings(deviceType);

			if (settings == null) return;

			// Here both numbers are the ones the user typed, unchanged.
			string
				 id = string.Format("{0}.{1}", cardNumber, portNumber);

			Console.WriteLine(
				 DeviceManager.ForceDevice(settings, port.GlobalIndex)
					  ?
					  "Forced {0} on {1}."
					  :
					  "Failed to force {0} on {1}.",
				 deviceType, id);
		}

		private void ForceAll(string deviceType)
		{
			var settings =
				 GetDeviceSettings(deviceType);

			// We couldn't retrieve the device settings, nothing more we can do.

			if (settings == null) return;

			CardsManager
				 cards = DeviceManager.Cards;

			// The query is lazy, so ForceDevice runs for each primary port only as the loop below
			// enumerates it. Only failing ports reach the output, so successes print nothing.
			var failures =
				 from c in cards
				 from p in c.PrimaryPorts
				 where !DeviceManager.ForceDevice(settings, p.GlobalIndex)
				 select new {card = c, port = p, id = FormatPortId(c, p)};

			foreach (string id in failures.Select(o => o.id))
			{
				Console.WriteLine("Failed to force device on {0}.", id);
			}
		}

		private static string FormatPortId(BulkIOCard card, PrimaryPort port)
		{
			// Both parts are one-based, so a card with GlobalIndex 0 and a port with IndexOnCard 3
			// give "1.4".
			return string.Format("{0}.{1}", card.GlobalIndex + 1, port.IndexOnCard + 1);
		}
	}
}
