/*
 * Adds, removes or toggles a diagnostic lockdown token on a domain address in the shared
 * LockdownRegistry, then prints the outcome with the domain's name. All three operations use the
 * same token instance, so they act on the lockdown placed through this class rather than on other
 * tokens registered against the address.
 */
using System;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
	internal sealed class LockdownToggler
	{
		private readonly NetManager _netManager;

		internal LockdownToggler(NetManager netManager)
		{
			_netManager = netManager;
		}

		private string GetDomainName(Address address)
		{
			PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");
			return _netManager.Domains.Lookup(address).ToString();
		}

		private sealed class DiagnosticLockdownToken : RoutingLockdownToken
		{
			/// <summary>
			/// Reusing one instance means Add, Remove and Toggle always refer to the same token.
			/// </summary>
			public static readonly DiagnosticLockdownToken Instance = new DiagnosticLockdownToken();
			public override string DisplayName
			{
				get { return "DiagnosticLockdown"; }
			}
		}

		public void Add(Address address)
		{
			PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");
			// The registry's bool result picks the message: true is reported as newly locked down,
			// false as already locked down.
			Console.WriteLine(
				Singleton<LockdownRegistry>.Instance.RegisterTokenAgainstAddress(DiagnosticLockdownToken.Instance, address)
					? "Locked-down {0}."
					: "{0} is already locked-down.",
				GetDomainName(address));
		}

		public void Remove(Address address)
		{
			PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");
			Console.WriteLine(
				Singleton<LockdownRegistry>.Instance.DeregisterTokenFromAddress(DiagnosticLockdownToken.Instance, address)
					? "Removed {0} from lock-down."
					: "{0} is not already locked-down.",
				GetDomainName(address));
		}

		public void Toggle(Address address)
		{
			PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");

			var tokens = Singleton<LockdownRegistry>.Instance.GetLockdownTokens(address);

			// Toggle checks only for this class's token, so an address locked down by other tokens
			// still gets the diagnostic token added.
			if( null != tokens && tokens.Contains(DiagnosticLockdownToken.Instance) )
				Remove(address);
			else
				Add(address);
		}
	}
}
