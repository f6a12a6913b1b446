/*
 * Locks down domains and releases them from the console, using one private token in the lockdown
 * registry, and prints the outcome of each change. Because every change made here uses the same
 * singleton token, these diagnostic lockdowns can be told apart from lockdowns that other tokens
 * apply to the same address.
 */
using System.ComponentModel.Composition;

using PRIRORA.SolraLor;
using PRIRORA.ConsoleRouting.Lockdown;
namespace ConsoleRouting
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class DiagnosticLockdownManager
	{
		[ImportingConstructor]
		private DiagnosticLockdownManager(NetManager netManager, LockdownRegistry lockdownRegistry)
		{
			this.netManager = netManager;
			this.lockdownRegistry = lockdownRegistry;
		}

		private string GetDomainName(Address address)
		{
			return this.netManager.Domains.Lookup(address).ToString();
		}

		/// <summary>
		/// The registry reports false when the token is already registered against the address, and
		/// this picks the "already locked-down" message.
		/// </summary>
		public void Add(Address address)
		{
			System.Console.WriteLine(!this.lockdownRegistry.RegisterTokenAgainstAddress(DiagnosticLockdownManager.DiagnosticLockdownToken.Instance, address) ? "{0} is already locked-down." : "Locked-down {0}.", this.GetDomainName(address));
		}

		public void Remove(Address address)
		{
			System.Console.WriteLine(!this.lockdownRegistry.DeregisterTokenFromAddress(DiagnosticLockdownManager.DiagnosticLockdownToken.Instance, address) ? "{0} is not already locked-down." : "Removed {0} from lock-down.", this.GetDomainName(address));
		}

		/// <summary>
		/// A null token set means the address has no tokens at all, so it falls through to Add; a
		/// set without this token also adds it.
		/// </summary>
		public void Toggle(Address address)
		{
			System.Collections.Generic.HashSet<RoutingLockdownToken> set = this.lockdownRegistry.GetLockdownTokens(address);
			if (set != null && set.Contains(DiagnosticLockdownManager.DiagnosticLockdownToken.Instance))
			{
				this.Remove(address);
				return;
			}
			this.Add(address);
		}

		private readonly NetManager netManager;

		private readonly LockdownRegistry lockdownRegistry;

		private sealed class DiagnosticLockdownToken : RoutingLockdownToken
		{
			public override string DisplayName => "DiagnosticLockdown";

			/// <summary>
			/// The single shared token instance that every call in this manager registers,
			/// deregisters and checks for.
			/// </summary>
			public static readonly DiagnosticLockdownManager.DiagnosticLockdownToken Instance = new DiagnosticLockdownManager.DiagnosticLockdownToken();
		}
	}
}
