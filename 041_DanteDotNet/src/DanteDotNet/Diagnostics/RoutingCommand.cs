/*
 * Implements console commands that subscribe receive (RX) channels to transmit (TX) channels,
 * switch a device's VLAN config, and drive the domain manager handler. Each command class exposes
 * a Cmd property that binds a command name, help text, a handler method and its argument
 * definitions, and the interpreter calls the handler with the parsed values. The two subscription
 * commands share NodeQueue helpers: these resolve devices through GetOrOpenConnectionToDevice,
 * pick channels by index or range, and call SetSubscription on each RX channel's host device. The
 * domain commands send requests to DanteAPI.DomainHandler and print the results from callbacks,
 * and TemplateSet gathers them under one "Domains" level exported for composition.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Channel = SolteRen.Routing.Channel;
using DanteSubscription = SolteRen.Routing.DanteSubscription;
using Device = SolteRen.Routing.Device;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	/// <summary>
	/// Single-channel subscribe command, built on the shared NodeQueue argument definitions and
	/// lookup helpers.
	/// </summary>
	internal sealed class ReferenceTable : NodeQueue
	{
		public override Cmd Cmd
		{
			get
			{
				// The arguments are RXDevice and RXChannel, both mandatory, then TXDevice and
				// TXChannel, both optional.
				return new Cmd("SUBscribe", "Subscribes an RX channel to a TX channel; omit TX device/channel to clear RX " +
				               "channel's subscription.",
					EnableClient, currentFilter, lastCancel, reasonCache, containerInstance);
				
			}
		}

		/// <summary>
		/// Resolves the RX device and channel first. The TX side is resolved only when both TX
		/// arguments are present; with either one missing, the RX channel is given
		/// DanteSubscription.Blank, which clears its subscription.
		/// </summary>
		private void EnableClient(UserArgumentValues parentUri)
		{
			if(!InsertFunction(parentUri, out var cancelAvailable, out var containerDisposed))
				return;

			RoutingDevice ownerTxDevice = null;
			TxChannel txChannel = null;

			DanteSubscription identifier;

			if(parentUri.ArgumentIsPresent(reasonCache.Name)
			   && parentUri.ArgumentIsPresent(containerInstance.Name))
			{
				if(!FormatMenu(parentUri, out ownerTxDevice, out txChannel))
					return;

				// The subscription uses the TX device's ActualName, whereas range subscriptions
				// built in BatchBuildPackage use ProvisionalName.
				identifier = new DanteSubscription(ownerTxDevice.Names.ActualName, txChannel.Name);
			}
			else		// Just an RX channel-based command; no TX device and channel to resolve
			{
				identifier = DanteSubscription.Blank;
			}

			// When clearing, ownerTxDevice and txChannel stay null, so the right side prints as
			// "NULL", giving for example "3@Mixer <- NULL".
			string description = ReplacePath(cancelAvailable, containerDisposed) + " <- " + ReplacePath(ownerTxDevice, txChannel);

			cancelAvailable.SetSubscription(containerDisposed, identifier);

			System.Console.WriteLine("Requested " + description);
		}

		/// <summary>
		/// Formats a channel as name@ActualName of the device, or "NULL" if either argument is
		/// null.
		/// </summary>
		private static string ReplacePath(RoutingDevice parentUri, Channel cancelAvailable)
		{
			if(parentUri == null || cancelAvailable == null)
				return "NULL";

			return cancelAvailable.Name + '@'
			       + parentUri.Names.ActualName;
		}
	}

	internal sealed class DialogHelper : NodeQueue
	{
		/// <summary>
		/// These constants serve both as argument names in the Cmd definition and as lookup keys in
		/// EnableClient, so each pair must stay identical.
		/// </summary>
		const string reasonID = "RANGESUBscribe";

		const string outputAvailable = "RXDeviceName";
		const string currentWindow = "FirstRXChannelIndex";
		const string generatorSet = "RXChannelCount";

		const string versionID = "TXDeviceName";
		const string uriID = "FirstTXChannelIndex";
		const string outputInstance = "TXChannelCount";
		const string firstFont = "Repeat";

		public override Cmd Cmd
		{
			get
			{
				return new Cmd(reasonID, "Subscribes a range of RX channels to a TX channel or a range of TX channels", EnableClient,
					new MandatoryArgument(outputAvailable, "Name of the device that hosts the RX channels to be subscribed/unsubscribed."),
					new OptionalArgument(currentWindow, "Zero-based index of the first RX channel to be "
					                                                 + "subscribed/unsubscribed. Omit to start at the first RX channel."),
					new OptionalArgument(generatorSet, "Number of RX channels to be subscribed/unsubscribed. Omit to exhaust RX "
					                                                + "channels."),
					new SwitchValueArgument('d', versionID, "Name of the device that hosts the TX channels to be subscribed "
					                                                    + "to. Omit to clear subscriptions of specified RX channels."),
					new SwitchValueArgument('s', uriID, "Zero-based index of the first TX channel to be subscribed to. Omit to "
					                                                  + "start at the first TX channel. Only valid in combination with" +
					                                                  " {0}.", versionID),
					new SwitchValueArgument('c', outputInstance, "Number of TX channels to be subscribed. Omit to exhaust TX channels. Only "
					                                                    + "valid in combination with {0}.", versionID),
					new SwitchArgument('r', firstFont, "Repeat the sequence of TX channels if a larger number of RX channels is " +
					                                                "specified."));
			}
		}

		/// <summary>
		/// Resolves the RX device and its channel range first. Without a TX device it unsubscribes
		/// that range; otherwise it resolves the TX device and range and maps RX onto TX. Any
		/// failed step prints a message or returns null and stops the command.
		/// </summary>
		private void EnableClient(UserArgumentValues parentUri)
		{
			if(!parentUri.GetValueForArgument(outputAvailable, out string parameterInstance))
				return;

			RoutingDevice childState = GetOrOpenConnectionToDevice(parameterInstance);

			if(childState == null)
			{
				System.Console.WriteLine("Failed to get or open a connection to \"{0}\".", parameterInstance);
				return;
			}

			// With neither index nor count given, the range runs from RX channel 0 through the
			// last channel.
			RxChannel[] payloads = BuildConfig(parentUri, childState.DeviceRxChannels, currentWindow, generatorSet);

			if(payloads == null)
				return;

			// The TX start and count switches are read only after this check, so they have no
			// effect unless a TX device is named.
			if(!parentUri.GetValueForArgument(versionID, out string outcomeSet))
			{
				FindDeployment(payloads);
				return;
			}

			RoutingDevice fatalResult = GetOrOpenConnectionToDevice(outcomeSet);

			if(fatalResult == null)
			{
				System.Console.WriteLine("Failed to get or open a connection to \"{0}\".", outcomeSet);
				return;
			}

			TxChannel[] divHandler = BuildConfig(parentUri, fatalResult.DeviceTxChannels,
				uriID, outputInstance);

			if(divHandler == null)
				return;

			// Repeat is a plain switch; its presence alone enables cycling the TX sequence.
			RebuildEditor(payloads, divHandler, parentUri.ArgumentIsPresent(firstFont));
		}
	}

	/// <summary>
	/// Base class for subscription commands, holding shared argument definitions and the channel
	/// resolution and subscription helpers.
	/// </summary>
	internal abstract class NodeQueue : Command
	{
		/// <summary>
		/// Static, so one set of argument objects is shared by every derived command.
		/// </summary>
		protected static readonly Argument currentFilter = new MandatoryArgument("RXDevice", 
			"Name of the receiving (subscribing) device.");

		protected static readonly Argument lastCancel = new MandatoryArgument("RXChannel",
			"Index of the channel to which the subscription is made.");

		protected static readonly Argument reasonCache = new OptionalArgument("TXDevice", 
			"Name of the transmitting device (omit to clear subscription).");

		protected static readonly Argument containerInstance = new OptionalArgument("TXChannel", 
			"Index of the transmitted channel (omit to clear subscription).");

		/// <summary>
		/// Both out values are always assigned. The method returns false after printing a reason
		/// when the RX device can't be opened or has no channel at the given index. The int index
		/// is cast to uint before lookup.
		/// </summary>
		protected bool InsertFunction(UserArgumentValues parentUri, out RoutingDevice cancelAvailable, out RxChannel containerDisposed)
		{
			parentUri.GetValueForArgument(currentFilter.Name, out string nameOrAdaptor);
			cancelAvailable = GetOrOpenConnectionToDevice(nameOrAdaptor);

			if(cancelAvailable == null)
			{
				System.Console.WriteLine("Failed to find RX device {0}", nameOrAdaptor);
				containerDisposed = null;
				return false;
			}

			parentUri.GetInt32ValueForArgument(lastCancel.Name, out int indexNumber);
			containerDisposed = cancelAvailable.DeviceRxChannels.GetChannelByIndex((uint) indexNumber);

			if(containerDisposed == null)
			{
				System.Console.WriteLine("Failed to recover RX channel of index {0} from {1}",
					indexNumber, cancelAvailable);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Same as InsertFunction, but for the TX device and channel arguments.
		/// </summary>
		protected bool FormatMenu(UserArgumentValues parentUri, out RoutingDevice cancelAvailable, out TxChannel containerDisposed)
		{
			parentUri.GetValueForArgument(reasonCache.Name, out string nameOrAdaptor);
			cancelAvailable = GetOrOpenConnectionToDevice(nameOrAdaptor);

			if(cancelAvailable == null)
			{
				System.Console.WriteLine("Failed to find TX device {0}", nameOrAdaptor);
				containerDisposed = null;
				return false;
			}

			parentUri.GetInt32ValueForArgument(containerInstance.Name, out int indexNumber);
			containerDisposed = cancelAvailable.DeviceTxChannels.GetChannelByIndex((uint) indexNumber);

			if(containerDisposed == null)
			{
				System.Console.WriteLine("Failed to recover TX channel of index {0} from {1}",
					indexNumber, cancelAvailable);
				return false;
			}

			return true;
		}

		/// <summary>
		/// The start index defaults to 0 and must be below AllChannels.Length. The optional count
		/// must be fully met. For example, with 8 channels, start 6 and count 4, Take yields 2, so
		/// the method returns null; start 8 returns null at the first check. Callers treat null as
		/// failure and return.
		/// </summary>
		protected static TChannel[] BuildConfig<TChannel>(UserArgumentValues ak, DeviceChannels<TChannel> cancelAvailable,
			string containerDisposed, string sessionPosition) where TChannel : Channel
		{
			if(!ak.GetUInt32ValueForArgument(containerDisposed, out uint window))
				window = 0;

			var set = cancelAvailable.AllChannels;

			if(set.Length <= window)
			{
				System.Console.WriteLine("Insufficient channels ({0}) to start at index {1}.", set.Length, window);
				return null;
			}

			var connection = set.Skip((int) window);

			// Without a count, every channel from the start index onward is returned.
			if(ak.GetUInt32ValueForArgument(sessionPosition, out uint length))
			{
				var generateChannels = connection.Take((int) length).ToArray();

				if(generateChannels.Length != length)
				{
					System.Console.WriteLine(
						"Insufficient channels ({0}) to start at index {1} and take a range of {2}.", set.Length, window,
						length);
					return null;
				}

				connection = generateChannels;
			}

			return connection.ToArray();
		}

		/// <summary>
		/// Grouping by HostDevice prints one line per device, then clears each channel with a blank
		/// subscription on that device.
		/// </summary>
		protected static void FindDeployment(RxChannel[] parentUri)
		{
			foreach(var connection in parentUri.GroupBy(rxChannel => rxChannel.HostDevice))
			{
				var producerSession = connection.Key;
				System.Console.WriteLine("Unsubscribing {0} channels at {1}.",
					connection.Count(), producerSession);

				foreach(RxChannel channel in connection)
				{
					producerSession.SetSubscription(channel, DanteSubscription.Blank);
				}
			}
		}

		/// <summary>
		/// Equal lengths pair channels one to one; unequal lengths proceed only when repetition is
		/// requested. Two empty ranges take the one-to-one path and subscribe nothing.
		/// </summary>
		protected static void RebuildEditor(RxChannel[] parentUri, TxChannel[] cancelAvailable, bool containerDisposed = false)
		{
			// One-to-one mapping:
			if(cancelAvailable.Length == parentUri.Length)
			{
				DetachFile(parentUri, cancelAvailable);
				return;
			}

			// Repeat the TX channel sequence only if a flag for that purpose was provided:
			if(containerDisposed)
			{
				// This check also keeps the division in the next step from dividing by zero.
				if(cancelAvailable.Length == 0)
				{
					System.Console.WriteLine("FAILED: the TX channel range is empty, so it can not be repeated over {0} RX channels.",
						parentUri.Length);
					return;
				}

				// The repeat count is the integer quotient plus one, which always yields at least
				// as many TX entries as RX channels. For 5 RX and 2 TX, 5/2+1 = 3 repeats give 6
				// entries; Zip stops at 5, pairing RX0 to RX4 with TX0, TX1, TX0, TX1, TX0. For 2
				// RX and 4 TX, one repeat is used and only TX0 and TX1 are used.
				int attempts = parentUri.Length / cancelAvailable.Length + 1;
				var publishMode = Enumerable.Repeat(cancelAvailable, attempts).SelectMany(channels => channels);

				DetachFile(parentUri, publishMode);
				return;
			}

			System.Console.WriteLine("FAILED: RX and TX channel range lengths do not match ({0} vs {1}) and a repeated TX channel sequence "+
			                         "was not requested, so can not perform subscriptions.", parentUri.Length, cancelAvailable.Length);
		}

		/// <summary>
		/// Zip ends at the shorter sequence, so the surplus from a repeated TX sequence is dropped.
		/// GroupBy reads the whole zipped sequence before yielding its first group. Therefore every
		/// BatchBuildPackage conversion runs, and any exception it raises surfaces, before this
		/// method makes any SetSubscription call.
		/// </summary>
		private static void DetachFile(RxChannel[] parentUri, IEnumerable<TxChannel> cancelAvailable)
		{
			foreach(var connection in parentUri.Zip(cancelAvailable.Select(BatchBuildPackage),
				        ( rxChannel, subscription) => new {rxChannel = rxChannel,
					        subscription = subscription}).GroupBy(pair => pair.rxChannel.HostDevice))
			{
				var producerSession = connection.Key;

				System.Console.WriteLine("Subscribing {0} channels at {1}.",
					connection.Count(), producerSession);

				foreach(var channel in connection)
				{
					producerSession.SetSubscription(channel.rxChannel, channel.subscription);
				}
			}
		}

		/// <summary>
		/// Builds the subscription from the TX host device's ProvisionalName and the channel name.
		/// </summary>
		private static DanteSubscription BatchBuildPackage(TxChannel parentUri)
		{
			GetHostDeviceOrThrow("txChannel", parentUri, out RoutingDevice cancelAvailable);

			return new DanteSubscription(cancelAvailable.Names.ProvisionalName, parentUri.Name);
		}
	}

	/// <summary>
	/// Command that asks an existing device to change its switch VLAN config to a named
	/// SwitchVlanId value.
	/// </summary>
	internal sealed class GroupResolver : Command
	{
		private static readonly SeverityTraceSource Logger = new SeverityTraceSource(
			"ConfigureDeviceSwitchVlanCommand", SourceLevels.Information);

		private static readonly Argument DeviceNameArg = new MandatoryArgument("device name",
			"Exact name of the device whose switch VLAN config is to be changed.");

		/// <summary>
		/// The help text lists every SwitchVlanId name, joined with commas, in place of {0}.
		/// </summary>
		private static readonly Argument RequestedConfigArg = new MandatoryArgument("id",
			"Switch VLAN config to switch to; options are: {0}.",
			Enum.GetNames(typeof(SolteRen.ConMon.SwitchVlanId)).AsString(false, false, ","));

		public override Cmd Cmd
		{
			get
			{
				return new Cmd("CONFIGSWITCHVLAN", "Configure switch VLAN at a given device.", EnableClient, DeviceNameArg, RequestedConfigArg);
			}
		}

		/// <summary>
		/// Stops quietly if the device lookup yields null or the id doesn't parse as a
		/// SwitchVlanId. Otherwise it logs the attempt and passes the value to the device's
		/// SwitchVlanConfigHandler.
		/// </summary>
		private void EnableClient(UserArgumentValues parentUri)
		{
			var friend = GetExistingDeviceFromArg(parentUri);

			if(friend == null)
				return;

			if(!parentUri.GetEnumValueForArgument(RequestedConfigArg.Name, out SolteRen.ConMon.SwitchVlanId loadStart))
				return;

			Logger.TraceEvent(TraceEventType.Information, 0,
				"Attempting to change the switch VLAN config of {0} to {1} via the command line.", friend, loadStart);

			friend.SwitchVlanConfigHandler.RequestSetSwitchVlanConfig(loadStart);
		}
	}
	/// <summary>
	/// Discovered through MEF as an ICommand. It builds its "Domains" level once, in the
	/// constructor, and AddToLevel nests that level under the given parent.
	/// </summary>
	[Export(typeof(PRIRORA.DanteDotNet.Diagnostics.ICommand))]
	internal sealed class TemplateSet : PRIRORA.DanteDotNet.Diagnostics.ICommand
	{
		private readonly CmdLevel childUri;

		public TemplateSet()
		{
			// Each command's Cmd is read once here, so the Cmd objects are created at construction
			// and reused after that.
			childUri = new CmdLevel("Domains", "Domains commands");
			childUri.AddCmd(new ActionQueue().Cmd);
			childUri.AddCmd(new ConnectionSettings().Cmd);
			childUri.AddCmd(new MethodEditor().Cmd);
			childUri.AddCmd(new EmulatorDesigner().Cmd);
			childUri.AddCmd(new ControlOptions().Cmd);
			childUri.AddCmd(new IconSettingsEditorSerializer().Cmd);
			childUri.AddCmd(new EditorSerializerEditorSerializer().Cmd);
			childUri.AddCmd(new BookmarkConverterEditorSerializer().Cmd);
			childUri.AddCmd(new ConditionContextEditorSerializer().Cmd);
			childUri.AddCmd(new CommandAttributeEditorSerializer().Cmd);
			childUri.AddCmd(new PageAttributeEditorSerializer().Cmd);
		}

		public void AddToLevel(CmdLevel level)
		{
			level.AddCmd(childUri);
		}
	}

	internal sealed class ActionQueue : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
	{
		public override Cmd Cmd
		{
			get
			{
				return new Cmd("Disconnect", "Terminate a connection to the domain manager", ChangeProcess);
			}
		}

		/// <summary>
		/// Sends a disconnect request. The callback prints the request and whether WasSuccessful is
		/// set.
		/// </summary>
		private void ChangeProcess()
		{
			var loadOrder = DanteAPI.DomainHandler;

			loadOrder.RequestDisconnect(new SolteRen.Domains.DomainHandlerRequest
			{
				Callback = parentUri =>
					System.Console.WriteLine("Request ({0}) {1}", parentUri, parentUri.WasSuccessful ? "succeeded" : "failed")
			});
		}
	}

	internal sealed class ConnectionSettings : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
	{
		public override Cmd Cmd
		{
			get
			{
				return new Cmd("DomainData", "Show domain data in domain handler", ChangeProcess);
			}
		}
		private void ChangeProcess()
		{
			var loadOrder = DanteAPI.DomainHandler;

			loadOrder.RequestGetDomainData(new SolteRen.Domains.GetDomainDataRequest
			{
				Callback = ReplaceBuilder
			});
		}

		/// <summary>
		/// Prints the domain count, then each domain preceded by a blank line. If DomainData is
		/// null, it prints the handler's current State instead.
		/// </summary>
		private void ReplaceBuilder(SolteRen.Domains.GetDomainDataRequest parentUri)
		{
			var tokenContext = parentUri.DomainData;

			if(tokenContext != null)
			{
				System.Console.WriteLine("Domains: {0}", tokenContext.Count);
				foreach(var info in tokenContext)
				{
					System.Console.WriteLine();
					OutputDanteDomainInfoToConsole(info);
				}
			}
			else
			{
				System.Console.WriteLine("No domain data returned");
				System.Console.WriteLine("State is: {0}", DanteAPI.DomainHandler.State);
			}
		}
	}

	internal sealed class MethodEditor : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
	{
		public override Cmd Cmd
		{
			get
			{
				return new Cmd("GetAddress", "Show the address of the connected Domain Manager", ChangeProcess);
			}
		}

		private void ChangeProcess()
		{
			var loadOrder = DanteAPI.DomainHandler;

			// D4 pads the port to at least four digits, so 80 prints as 0080.
			loadOrder.RequestGetAddress(new SolteRen.Domains.GetAddressRequest
			{
				Callback = parentUri => 
					System.Console.WriteLine("Address is {0}:{1:D4}", parentUri.HostnameOrIpAddress, parentUri.Port)
			});
		}
	}

	internal sealed class EmulatorDesigner : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
	{
		public override Cmd Cmd
		{
			get
			{
				return new Cmd("GetCurrentDomainInfo", "Gets info about the current domain", ChangeProcess);
			}
		}
		private void ChangeProcess()
		{
			var loadOrder = DanteAPI.DomainHandler;

			loadOrder.RequestGetCurrentDomainInfo(new SolteRen.Domains.GetCurrentDomainInfoRequest
			{
				Callback = ReplaceBuilder
			});
		}

		/// <summary>
		/// Prints the current domain if one was returned, otherwise the handler's State.
		/// </summary>
		private void ReplaceBuilder(SolteRen.Domains.GetCurrentDomainInfoRequest parentUri)
		{
			if(parentUri.CurrentDomainInfo != null)
			{
				OutputDanteDomainInfoToConsole(parentUri.CurrentDomainInfo);
			}
			else
			{
				System.Console.WriteLine("No domain info returned");
				System.Console.WriteLine("State is: {0}", DanteAPI.DomainHandler.State);
			}
		}
	}

	internal sealed class ControlOptions : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
	{
		public override Cmd Cmd
		{
			get
			{
				return new Cmd("InitiateConnection", "Initiate a connection to the domain manager", ChangeProcess,
					new MandatoryArgument("Username", "User name to connect with"),
					new MandatoryArgument("Password", "Password to connect with"));
			}
		}

		/// <summary>
		/// Both credentials are mandatory. If either can't be read, no request is sent; otherwise
		/// both are passed to the request constructor.
		/// </summary>
		private void ChangeProcess(UserArgumentValues parentUri)
		{
			if(!parentUri.GetValueForArgument("Username", out string identifierSize))
				return;

			if(!parentUri.GetValueForArgument("Password", out string isEnabled))
				return;

			var loadOrder = DanteAPI.DomainHandler;

			loadOrder.RequestInitiateConnection(new SolteRen.Domains.InitiateConnectionRequest(identifierSize, isEnabled)
			{
				Callback = request => 
					System.Console.WriteLine("Request ({0}) {1}", request, request.WasSuccessful ? "succeeded" : "failed")
			});
		}
	}
}
