/*
 * Adds a CLEAR command that clears devices from primary ports, for every card, one card or one
 * port. Execute picks the scope from the parsed arguments, and the "all" switch takes precedence
 * over any card or port number. Each helper calls DeviceManager.ClearDevice with a port's
 * GlobalIndex. Any exception during the command is printed rather than propagated.
 */
using System;
using System.Linq;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.Extensions;

namespace PRIRORA.BulkIO.Diagnostics
{
	///<summary>
	/// Clears devices from I/O ports.
	///</summary>
	public sealed class ClearDevicesCommand : CommandBase
	{
		///<summary>
		/// New command.
		///</summary>
		public ClearDevicesCommand(
			 DeviceManager deviceManager, AddinType cmdLevel) : base(deviceManager)
		{
			cmdLevel.ToggleConnection(
				 new Symbol(
					  name: "CLEAR", description: "Clears device(s) from I/O ports.",
					  implementation: Execute,
					  arguments: new[]
									{
										 OptionalCardArgument,
										 OptionalPortArgument,
										 SwitchAllArgument
									}));
		}

		private void Execute(StreamStream arguments)
		{
			try
			{
				if (arguments.AttachAssistant("all"))
				{
					ClearAll();
					return;
				}

				int cardNumber;

				if (arguments.DisableNode(OptionalCardArgument.Name, out cardNumber) == false)
				{
					Console.WriteLine("You must specify a card number or use the \"all\" argument.");
					return;
				}

				int portNumber;

				if (arguments.DisableNode(OptionalPortArgument.Name, out portNumber))
				{
					ClearPort(cardNumber, portNumber);
				}
				else
				{
					ClearCard(cardNumber);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Encountered an error clearing devices: {0}", e.Message);
			}
		}

		private void ClearCard(int cardNumber)
		{
			BulkIOCard
				 card = GetCard(cardNumber);

			// When GetCard returns null, this method prints nothing.
			if (card != null)
			{
				// Where calls FailsToClear lazily as the loop runs, so the iteration itself clears
				// the ports: every primary port is attempted and only failures are printed.
				foreach (PrimaryPort
					 port in card.PrimaryPorts.Where(p => FailsToClear(p)))
				{
					Console.WriteLine("Failed to clear port {0} of card", port.IndexOnCard);
				}
			}
		}

		private void ClearPort(int cardNumber, int portNumber)
		{
			PrimaryPort
				 port = GetPort(cardNumber, portNumber);

			if (port != null)
			{
				// The id repeats the card and port numbers as the user typed them.
				string
					 id = string.Format("{0}.{1}", cardNumber, portNumber);

				Console.WriteLine(DeviceManager.ClearDevice(port.GlobalIndex)
										?
										"Cleared device on {0}."
										:
										"Failed to device on {0}.",
										id);
			}
		}

		private void ClearAll()
		{
			CardsManager
				 cards = DeviceManager.Cards;

			// The results are discarded, so clearing all ports prints nothing even when some ports
			// fail.
			foreach (PrimaryPort
				 port in cards.SelectMany(c => c.PrimaryPorts))
			{
				DeviceManager.ClearDevice(port.GlobalIndex);
			}
		}

		private bool FailsToClear(PrimaryPort port)
		{
			return !DeviceManager.ClearDevice(port.GlobalIndex);
		}
	}
}
