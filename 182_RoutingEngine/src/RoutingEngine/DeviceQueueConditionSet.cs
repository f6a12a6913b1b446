using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Validation;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Supports the validation process by returning conditions for validated addresses
	/// </summary>
	internal abstract class DeviceQueueConditionSet : PRIRORA.UtilsLib.DisposableObject
	{
		private IRoutingContext context;
		private DomainsManager domains;
		private readonly Address destinationAddress;

		/// <summary>
		/// Gets the result to give to an address that fails template validation
		/// </summary>
		protected abstract Result InvalidAddressTemplateResult { get; }

		/// <summary>
		/// Gets the result to give to an address that is not permitted to participate
		/// in the validation process
		/// </summary>
		protected abstract Result PermissionFailedResult { get; }

		/// <summary>
		/// Maps the specified address to a result based on the specified properties of
		/// the addressed domain and the client validation data.
		/// </summary>
		/// <param name="domain">
		/// The domain to be routed to/from
		/// </param>
		/// <param name="clientValidator">
		/// The client validation data
		/// </param>
		/// <returns>
		/// The result to associated with the given address
		/// </returns>
		protected abstract Result TerminalAddressResult(
			Domain domain,
			ClientValidator clientValidator);

		/// <summary>
		/// Instantiates a new instance of the <see cref="DeviceQueueConditionSet"/> class
		/// using the specified context and destination address
		/// </summary>
		/// <param name="context">
		/// The routing context
		/// </param>
		/// <param name="destinationAddress">
		/// The address of the route destination
		/// </param>
		protected DeviceQueueConditionSet(
			IRoutingContext context,
			HostID destinationAddress)
		{
			this.context = context;
			this.domains = context.NetManager.Domains;
			this.destinationAddress = new Address(destinationAddress);
		}

		/// <summary>
		/// Gets the routing context
		/// </summary>
		protected IRoutingContext Context
		{
			get { return this.context; }
		}

		/// <summary>
		/// Performs the validation process over the collection of addresses
		/// </summary>
		/// <param name="addresses">
		/// The addresses for which to return validation result
		/// </param>
		/// <returns>
		/// An enumerator of arrays with each array checked against a template
		/// </returns>
		public IEnumerable<ActivatorEventArgsConditionSet[]> ValidateAndRoute(
			IEnumerable<Address> addresses)
		{
			// The array is enumerated twice, once for the check and once for the loop, so the
			// input is materialised first to avoid enumerating a lazy sequence twice.
			var addressesArray = addresses.ToArray();

			// Every address must be qualified at least to component level; otherwise the whole
			// call fails before any result is yielded.
			if (addressesArray.Any(a => a.QualifiedTo < Qualification.Component))
			{
				throw new ArgumentException(
					"One or more addresses are invalid",
					nameof(addresses));
			}

			foreach (var address in addressesArray)
			{
				// An IO address stands for several nested domains; each one is validated and the
				// results are yielded together as one array.
				if (address.IsIO)
				{
					var expandedAddresses = this.domains.GetNestedDomains(
						address,
						IoStyle.Any,
						Signals.None);

					// An IO address with no nested domains yields nothing, so it takes no slot in
					// the output.
					if (expandedAddresses.Length == 0)
					{
						continue;
					}
					
					yield return expandedAddresses.Select(
						this.ValidateAndRoute).ToArray();
					continue;
				}

				// Addresses that are neither IO nor component are skipped silently.
				if (address.IsComponent)
				{
					yield return
						new[] { this.ValidateAndRoute(address) };
				}
			}
		}

		/// <summary>
		/// Results come in a fixed order: unknown domain, then permission, then the subclass's own
		/// check. An offline domain is only traced and still goes on to be validated.
		/// </summary>
		private ActivatorEventArgsConditionSet ValidateAndRoute(Address address)
		{
			var domain = this.FindDomain(address);

			if (domain == null)
			{
				this.context.Trace.TraceEvent(
					TraceEventType.Verbose,
					0,
					"'{0}' is unavailable for routing.",
					address);

				return new ActivatorEventArgsConditionSet
					{
						Address = address,
						Result = this.InvalidAddressTemplateResult
					};
			}

			if (domain.NetStatus != NetworkStatus.Online)
			{
				this.context.Trace.TraceEvent(
					TraceEventType.Warning,
					0,
					"'{0}' is not online",
					domain);
			}

			var domainAddress = domain.Address;
			// Permission is judged for the domain's own address, which after redirection may
			// differ from the address that was passed in.
			var clientValidator = this.context.ClientManager.AuthenticateClientWithRespectToAddress(
				this.destinationAddress,
				domainAddress);

			if (!clientValidator.Result.HasBitFlag(ValidationCodes.Permitted))
			{
				return new ActivatorEventArgsConditionSet
					{
						Address = domainAddress,
						Result = this.PermissionFailedResult
					};
			}

			// The result carries the resolved domain address, not the requested one. Only an
			// unknown domain keeps the original address.
			return new ActivatorEventArgsConditionSet
				{
					Address = domainAddress,
					Result = this.TerminalAddressResult(domain, clientValidator)
				};
		}

		/// <summary>
		/// This follows the redirector. An alias of component level resolves directly; any other
		/// alias resolves to its first sub-domain, or to null when it has none.
		/// </summary>
		private Domain FindDomain(Address address)
		{
			var pair = this.domains.Redirector.GetRedirectedDomain(address);
			if (pair == null)
			{
				return null;
			}

			var alias = pair.Aliasing;
			if (alias == Domain.NoAlias)
			{
				return pair;
			}

			if (alias.IsComponent)
			{
				return this.domains.GetDomain(alias);
			}

			return this.domains.GetSubDomains(
				alias,
				IoStyle.Any,
				Signals.None).FirstOrDefault();
		}

		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				// Only the references are dropped; the context is not disposed here, because it is
				// not owned by this object.
				if (canDisposeManagedResources)
				{
					this.context = null;
					this.domains = null;
				}
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}

		private ActivatorEventArgsConditionSet ValidateAndRoute(
			Domain domain)
		{
			return this.ValidateAndRoute(domain.Address);
		}
	}
}
