/*
 * Adds, removes or toggles a lockdown on one address in the shared LockdownRegistry, always using
 * the single token instance held by the nested token class, and prints a message naming the
 * address's domain. The toggle checks whether that token is among the address's active tokens and
 * calls the remove or add method to match. The registry's boolean result picks which of the two
 * messages each action prints.
 */
using System;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
    sealed class ActionProvider
    {
        readonly NetManager mNetManager;

        internal ActionProvider(NetManager netManager)
        {
            this.mNetManager = netManager;       
        }
        /// <summary>
        /// Returns the domain name for the address as text for console messages; the caller must
        /// not pass the fully masked address.
        /// </summary>
        string ReplacePage(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");
            return mNetManager.Domains.Lookup(address).ToString();
        }

        // Puts the specified address under lockdown.
        public void ShowNetwork(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");
            // The registry call is the conditional's test, so registration happens before the
            // domain name is looked up for the message.
            Console.WriteLine(Singleton<LockdownRegistry>.Instance.RegisterTokenAgainstAddress(DeploymentList.userDataMap, address)
                ? "Locked-down {0}."
                : "{0} is already locked-down.", ReplacePage(address));
        }

        // Removes the specified domain from lockdown.
        public void AttachWindow(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");
            Console.WriteLine(Singleton<LockdownRegistry>.Instance.DeregisterTokenFromAddress(DeploymentList.userDataMap, address)
                ? "Removed {0} from lock-down."
                : "{0} is not already locked-down.", ReplacePage(address));
        }

        // Removes or adds the specified address from or to lockdown.
        public void CopyBuilder(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");
            var activeLockdownTokens = Singleton<LockdownRegistry>.Instance.GetActiveLockdownTokens(address);
            // A null result means the address has no active tokens; locks held by other tokens are
            // ignored, so an address locked only by another token still gets this token added.
            if (activeLockdownTokens != null && activeLockdownTokens.Contains(DeploymentList.userDataMap))
            {
                AttachWindow(address);
            }
            else
            {
                ShowNetwork(address);
            }
        }

        sealed class DeploymentList : RoutingLockdownToken
        {
            public DeploymentList(): base(false)
            {}

            /// <summary>
            /// One shared instance is used for every add, remove and toggle, so the registry can
            /// tell this console's locks apart from other causes of lockdown.
            /// </summary>
            public static readonly DeploymentList userDataMap = new DeploymentList();

            public override string DisplayName
            {
                // Used as a column heading in the lockdown table that DeviceTree prints.
                get { return "DiagnosticLockdown"; }
            }
        }
    }
}
