/*
 * Changes the lockdown of one domain by registering or deregistering a single private diagnostic
 * token in the shared LockdownRegistry. Other tokens in the registry are never touched, so a
 * domain can stay locked down after a removal here. Each operation prints a line that uses the
 * domain's looked-up name and says whether the registry changed.
 */
using System;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
	/// <summary>
	///   Adds domains to and removes them from the lockdown registry.
	/// </summary>
	internal sealed class LockdownEditor
	{
		#region Construction

		internal LockdownEditor (PRIRORA.SolraLor.NetManager netManager)
		{ this.netManager = netManager; }

		#endregion Construction

		#region Operations

		private string GetDomainDisplayName (PRIRORA.SolraLor.Address address)
		{
			// Ensure.
			PRIRORA.UtilsLib.PriroraAssert.Assert (address != PRIRORA.SolraLor.Address.FullyMasked, "address != Address.FullyMasked");
			return this.netManager.Domains.Lookup (address).ToString ();
		}

		public void AddLockdown (PRIRORA.SolraLor.Address address)
		{
			// Ensure.
			PRIRORA.UtilsLib.PriroraAssert.Assert (address != PRIRORA.SolraLor.Address.FullyMasked, "address != Address.FullyMasked");
			// The registry returns false when the token is already registered at the address, and
			// the message is chosen from that result.
			Console.WriteLine (
				(Singleton <LockdownRegistry>.Instance.RegisterTokenAgainstAddress (
					 DiagnosticLockdownToken.Instance,
					 address
					 ) ? "Locked-down {0}."
					 : "{0} is already locked-down."),
				GetDomainDisplayName (address)
				);
		}

		public void RemoveLockdown (PRIRORA.SolraLor.Address address)
		{
			// Ensure.
			PRIRORA.UtilsLib.PriroraAssert.Assert (address != PRIRORA.SolraLor.Address.FullyMasked, "address != Address.FullyMasked");
			Console.WriteLine (
				(Singleton <LockdownRegistry>.Instance.DeregisterTokenFromAddress (
					 DiagnosticLockdownToken.Instance,
					 address
					 ) ? "Removed {0} from lock-down."
					 : "{0} is not already locked-down."),
				GetDomainDisplayName (address)
				);
		}

		public void ToggleLockdown (PRIRORA.SolraLor.Address address)
		{
			// Ensure.
			PRIRORA.UtilsLib.PriroraAssert.Assert (address != PRIRORA.SolraLor.Address.FullyMasked, "address != Address.FullyMasked");
			// Toggling looks only at this editor's token. A domain locked down only by other
			// tokens has a null or token-free set here, so a toggle adds the diagnostic token
			// rather than removing anything.
			System.Collections.Generic.HashSet <RoutingLockdownToken> tokens =
				Singleton <LockdownRegistry>.Instance.GetActiveLockdownTokens (address);
			if (tokens != null
				    && tokens.Contains (DiagnosticLockdownToken.Instance))
			{
				RemoveLockdown (address);
			}
			else
			{
				AddLockdown (address);
			}
		}

		#endregion Operations

		#region DiagnosticLockdownTokenNestedClass

		/// <summary>
		/// One static instance serves as the identity of console lockdowns, so adding, removing and
		/// toggling all refer to the same registry entry. DisplayName becomes its column heading in
		/// the viewer.
		/// </summary>
		private sealed class DiagnosticLockdownToken : RoutingLockdownToken
		{
			public DiagnosticLockdownToken () : base (false)
			{ }

			public static readonly LockdownEditor.DiagnosticLockdownToken Instance = new LockdownEditor.DiagnosticLockdownToken ();

			public override string DisplayName => "DiagnosticLockdown";
		}

		#endregion DiagnosticLockdownTokenNestedClass

		#region Attributes

		private readonly PRIRORA.SolraLor.NetManager netManager;

		#endregion Attributes
	}
}
