/*
 * Defines six console diagnostic commands for the domain handler reached through
 * DanteAPI.DomainHandler: disconnect, list domain data, show the manager address, show current
 * domain info, initiate a connection and query write permission. Each command exposes a Cmd that
 * binds a name, help text, any arguments and an Execute method. Execute builds a request object,
 * attaches a callback and passes the request to the matching handler method. Results reach the
 * console only from those callbacks, so Execute prints nothing itself, apart from the capability
 * list shown when no usable capability is given.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Domains;
using SolteRen;
using SolteRen.Domains;
using PRIRORA.DanteDotNet.Diagnostics.Domains;
using DomainHandler = PRIRORA.DanteDotNet.Domains.DomainHandler;

namespace PRIRORA.DanteDotNet.Diagnostics
{ 
	internal sealed class DisconnectCommand : Command
	{ 
		/// <summary>
		/// Expression-bodied, so every read builds a fresh Cmd; each command below follows the same
		/// pattern.
		/// </summary>
		public override Cmd Cmd => new Cmd
		(
			"Disconnect",
			"Terminate a connection to the domain manager",
			Execute
		);

		private void Execute()
		{
			DomainHandler handler = DanteAPI.DomainHandler;

			DomainHandlerRequest request = new DomainHandlerRequest();

			// The callback prints the completed request object itself, through its ToString,
			// followed by whether it succeeded.
			request.Callback = completed => Console.WriteLine("Request ({0}) {1}", completed, completed.WasSuccessful ? "succeeded" : "failed");

			handler.RequestDisconnect(request);
		}
	}

	internal sealed class DomainDataCommand : Command
	{
		public override Cmd Cmd => new Cmd
		(
			"DomainData",
			"Show domain data in domain handler",
			Execute
		);

		private void Execute()
		{
			DomainHandler handler = DanteAPI.DomainHandler;

			GetDomainDataRequest request = new GetDomainDataRequest();

			request.Callback = OnDomainDataReceived;

			handler.RequestGetDomainData(request);
		}

		private void OnDomainDataReceived(GetDomainDataRequest request)
		{
			var domainData = request.DomainData;

			// A null list means nothing was returned, so the handler state is printed to help
			// explain why.
			if (domainData != null)
			{
				Console.WriteLine("Domains: {0}", domainData.Count);
				// Each domain is preceded by a blank line to separate the entries.
				foreach (DanteDomainInfo domainInfo in domainData)
				{
					Console.WriteLine();
					OutputDanteDomainInfoToConsole(domainInfo);
				}
			}
			else
			{
				Console.WriteLine("No domain data returned");
				Console.WriteLine("State is: {0}", DanteAPI.DomainHandler.State);
			}
		}
	}

	internal sealed class GetAddressCommand : Command
	{ 
		public override Cmd Cmd => new Cmd
		(
			"GetAddress",
			"Show the address of the connected Domain Manager",
			Execute
		);

		private void Execute()
		{
			DomainHandler handler = DanteAPI.DomainHandler;

			GetAddressRequest request = new GetAddressRequest();

			// D4 pads the port to at least four digits, so port 80 prints as 0080 while 4440
			// prints unchanged.
			request.Callback = completed => Console.WriteLine("Address is {0}:{1:D4}", completed.HostnameOrIpAddress, completed.Port);

			handler.RequestGetAddress(request);
		}
	}

	internal sealed class GetCurrentDomainInfoCommand : Command
	{
		public override Cmd Cmd => new Cmd
		(
			"GetCurrentDomainInfo",
			"Gets info about the current domain",
			Execute
		);

		private void Execute()
		{
			DomainHandler handler = DanteAPI.DomainHandler;

			GetCurrentDomainInfoRequest request = new GetCurrentDomainInfoRequest();

			request.Callback = OnCurrentDomainInfoReceived;

			handler.RequestGetCurrentDomainInfo(request);
		}

		private void OnCurrentDomainInfoReceived(GetCurrentDomainInfoRequest request)
		{
			// The single current domain is printed with the same formatter that DomainDataCommand
			// uses for each entry of its list.
			if (request.CurrentDomainInfo != null)
			{
				OutputDanteDomainInfoToConsole(request.CurrentDomainInfo);
			}
			else
			{
				Console.WriteLine("No domain info returned");
				Console.WriteLine("State is: {0}", DanteAPI.DomainHandler.State);
			}
		}
	}

	internal sealed class InitiateConnectionCommand : Command
	{
		public override Cmd Cmd => new Cmd
		(
			"InitiateConnection",
			"Initiate a connection to the domain manager",
			Execute,
			new MandatoryArgument("Username", "User name to connect with"),
			new MandatoryArgument("Password", "Password to connect with")
		);

		private void Execute(UserArgumentValues args)
		{
			// If either argument is missing, the command ends silently and no request is sent.
			if (!args.GetValueForArgument("Username", out var userName))
				return;

			if (!args.GetValueForArgument("Password", out var password))
				return;

			DomainHandler handler = DanteAPI.DomainHandler;

			InitiateConnectionRequest request = new InitiateConnectionRequest(userName, password);
			request.Callback = (completed) => Console.WriteLine("Request ({0}) {1}", completed, completed.WasSuccessful ? "succeeded" : "failed");

			handler.RequestInitiateConnection(request);
		}
	}

	internal sealed class QueryWritePermissionCommand : Command
	{
		public override Cmd Cmd => new Cmd
		(
			"QueryWritePermission",
			"Query whether the current user has write permission for a capability on a device",
			Execute,
			new OptionalArgument("Capability", "The Dante capability"),
			new OptionalArgument("DeviceName", "The name of the device to query")
		);

		private void Execute(UserArgumentValues args)
		{
			// Capability is declared optional, so omitting it or giving a value that Enum.TryParse
			// rejects lists the valid names instead of sending a query. This TryParse overload is
			// case-sensitive and also accepts numeric strings.
			if (!args.GetValueForArgument("Capability", out var capabilityName)
				|| !Enum.TryParse(capabilityName, out DanteCapability capability))
			{
				ShowCapabilities();
				return;
			}

			// The result is ignored because the device name is optional; the callback prints "on a
			// device" when the name is null or empty.
			args.GetValueForArgument("DeviceName", out string deviceName);

			var request = new QueryWritePermissionRequest(capability, deviceName);

			request.Callback = OnWritePermissionQueried;

			DanteAPI.DomainHandler.QueryWritePermissions(request);
		}

		private void ShowCapabilities()
		{
			Console.WriteLine("Dante capabilities are:");

			foreach (var name in Enum.GetNames(typeof(DanteCapability)))
			{
				Console.WriteLine(name);
			}
		}

		private void OnWritePermissionQueried(QueryWritePermissionRequest request)
		{
			if (request.WasSuccessful)
			{
				string permission = request.HasWritePermission ? "read/write" : "read only";
				string target = string.IsNullOrEmpty(request.DeviceName) ? "on a device" : string.Format("on device {0}", request.DeviceName);
				Console.WriteLine(
					"User has {0} permission for capability {1} {2}",
					permission,
					request.Capability,
					target);
			}
			else
			{
				// ResultString is included to report why the query failed.
				Console.WriteLine("Failed to query write permissions with {0}", request.ResultString);
			}
		}
	}
}
