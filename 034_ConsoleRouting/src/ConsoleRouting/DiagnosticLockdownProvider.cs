/*
 * Adds, removes or toggles one diagnostic lockdown token on a domain address in the shared
 * LockdownRegistry singleton. Each call prints its outcome to the console, using the domain name
 * looked up for the address. Toggle reads the address's current token set and then hands over to
 * Remove or Add, so it prints exactly one message. The token type is private and nested here, so
 * it cannot be named outside this class, and tokens from other causes on the same address are left
 * untouched.
 */
using PRIRORA.SolraLor;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
    /// <summary>Provider of the diagnostic lockdown used by the 'LOCKDOWN' command.</summary>
    internal sealed class DiagnosticLockdownProvider
    {
        /// <summary>
        /// Used only to turn an address into a printable domain name.
        /// </summary>
        private readonly NetManager netManager;


        internal DiagnosticLockdownProvider(NetManager netManager)
        {
            this.netManager = netManager;
        }


        private string GetDisplayName(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");

            return netManager.Domains.Lookup(address).ToString();
        }


        public void Add(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");

            // The message treats true as a new registration and false as an existing one, so
            // repeating Add just reports the state rather than failing.
            System.Console.WriteLine(Singleton<LockdownRegistry>.Instance.RegisterTokenAgainstAddress(
                DiagnosticLockdownToken.Instance, 
                address)
                                             ? "Locked-down {0}."
                                             : "{0} is already locked-down.", GetDisplayName(address));
        }

        public void Remove(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");

            // A false result means this token was not held against the address, even if other
            // tokens keep the address locked down.
            System.Console.WriteLine(
                Singleton<LockdownRegistry>.Instance.DeregisterTokenFromAddress(DiagnosticLockdownToken.Instance, address)
                    ? "Removed {0} from lock-down."
                    : "{0} is not already locked-down.", GetDisplayName(address));
        }

        public void Toggle(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");

            // GetLockdownTokens can give null when nothing holds the address, and that case falls
            // through to Add.
            System.Collections.Generic.HashSet<RoutingLockdownToken> hashSet =
                Singleton<LockdownRegistry>.Instance.GetLockdownTokens(address);

            if (hashSet != null && hashSet.Contains(DiagnosticLockdownToken.Instance))
                Remove(address);
            else
                Add(address);
        }


        /// <summary>
        /// The private constructor leaves Instance as the only object of this type, and both
        /// registration and the Contains check in Toggle look for that object.
        /// </summary>
        private sealed class DiagnosticLockdownToken : RoutingLockdownToken
        {
            private DiagnosticLockdownToken()
            {
            }


            public override string DisplayName
            {
                // LockdownLister uses this text as the column header for this token.
                get { return "DiagnosticLockdown"; }
            }

            /// <summary>
            /// Token for diagnostic lockdown (aka 'shield').
            /// </summary>
            public static readonly DiagnosticLockdownToken Instance = new DiagnosticLockdownToken();
        }
    }
}
