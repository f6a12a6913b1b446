/*
 * Changes the lockdown of one address in the shared LockdownRegistry singleton, always under a
 * private DiagnosticLockdownToken. Console requests therefore add and remove only that token and
 * leave other lockdown causes in place. Each action prints a message chosen by the registry's
 * boolean reply and filled with the looked-up domain name.
 */
using System;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
	internal sealed class LockdownController
	{
		/// <summary>
		/// One static Instance is used for every register and deregister call, so ToggleLockdown's
		/// Contains check finds the same object that AddToLockdown registered.
		/// </summary>
		private sealed class DiagnosticLockdownToken : RoutingLockdownToken
		{
			public static readonly DiagnosticLockdownToken Instance = new DiagnosticLockdownToken();

			public override string DisplayName => "DiagnosticLockdown";
		}

		private readonly NetManager netManager;

		internal LockdownController(NetManager netManager)
		{
			this.netManager = netManager;
		}

		private string GetDomainString(Address address)
		{
			PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");
			var host = this.netManager.Domains.Lookup(address);
			return host.ToString();
		}

		public void AddToLockdown(Address address)
		{
			PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");

			// A true reply selects the "Locked-down" text and false selects "already locked-down";
			// RemoveFromLockdown maps its reply the same way.
			string resultString = Singleton<LockdownRegistry>.Instance.RegisterTokenAgainstAddress(DiagnosticLockdownToken.Instance, address)
				? "Locked-down {0}."
				: "{0} is already locked-down.";
			Console.WriteLine(resultString, GetDomainString(address));
		}

		public void RemoveFromLockdown(Address address)
		{
			PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");

			string resultString = Singleton<LockdownRegistry>.Instance.DeregisterTokenFromAddress(DiagnosticLockdownToken.Instance, address)
				? "Removed {0} from lock-down."
				: "{0} is not already locked-down.";
			Console.WriteLine(resultString, GetDomainString(address));
		}

		public void ToggleLockdown(Address address)
		{
			PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");

			// The null check covers an address with no lockdown entry. Only the diagnostic token
			// decides the branch, so an address locked down by another cause alone is added to,
			// not removed.
			var lockdownsAgainstAddress = Singleton<LockdownRegistry>.Instance.GetLockdownTokens(address);
			if (lockdownsAgainstAddress != null && lockdownsAgainstAddress.Contains(DiagnosticLockdownToken.Instance))
			{
				RemoveFromLockdown(address);
			}
			else
			{
				AddToLockdown(address);
			}
		}
	}
}
