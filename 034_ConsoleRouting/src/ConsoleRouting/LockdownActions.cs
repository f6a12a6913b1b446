/*
 * Changes and reports a domain's lockdown state by registering or deregistering one shared
 * diagnostic token in the LockdownRegistry singleton, printing each outcome to the console. Toggle
 * chooses between Add and Remove by checking whether that token is already held for the address.
 */
using System;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
	/// <summary>
	/// Performs domain lock-down actions.
	/// </summary>
	internal sealed class LockdownActions
	{
		private readonly NetManager netManager;

		internal LockdownActions(NetManager netManager)
		{
			this.netManager = netManager;
		}

		/// <summary>
		/// All diagnostic lockdowns use this single instance, so registry lookups and Contains
		/// checks always compare against the same object; its DisplayName becomes its column
		/// heading in LockdownQuery tables.
		/// </summary>
		private sealed class DiagnosticLockdownToken : RoutingLockdownToken
		{
			public static readonly DiagnosticLockdownToken Instance = new DiagnosticLockdownToken();

			public override string DisplayName
			{ get { return "DiagnosticLockdown"; } }
		}

		/// <summary>
		/// Resolves the given domain address to its domain name for display.
		/// </summary>
		private string GetDomainDisplayName(Address address)
		{
			PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");
			return netManager.Domains.Lookup(address).ToString();
		}

		public void Add(Address address)
		{
			PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");
			// A false result from the registry selects the "already locked-down" message; true
			// means the token was newly registered.
			Console.WriteLine(
			!Singleton<LockdownRegistry>.Instance.RegisterTokenAgainstAddress(DiagnosticLockdownToken.Instance,
			address) ? "{0} is already locked-down." : "Locked-down {0}.",
			GetDomainDisplayName(address));
		}

		public void Remove(Address address)
		{
			PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");
			Console.WriteLine(
			!Singleton<LockdownRegistry>.Instance.DeregisterTokenFromAddress(DiagnosticLockdownToken.Instance,
			address) ? "{0} is not already locked-down." : "Removed {0} from lock-down.",
			GetDomainDisplayName(address));
		}

		public void Toggle(Address address)
		{
			PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");
			var tokens = Singleton<LockdownRegistry>.Instance.GetLockdownTokens(address);
			// A null token set means nothing is registered for the address, so control falls
			// through to Add.
			if (tokens != null && tokens.Contains(DiagnosticLockdownToken.Instance))
			Remove(address);
			else
			Add(address);
		}
	}
}
