/*
 * Adds, removes and toggles one fixed diagnostic lockdown token against a domain address in the
 * shared LockdownRegistry, printing each outcome to the console. Each public method asserts that
 * the address is not FullyMasked and calls the registry. The registry's boolean answer picks the
 * message, and GetDomainDisplay turns the address into the domain text shown. Toggle reads the
 * active tokens first and then hands off to Remove or Add.
 */
using System;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConsoleRouting
{
    internal sealed class DiagnosticLockdown
    {
        private readonly NetManager _ev;

        internal DiagnosticLockdown(NetManager ev)
        {
            _ev = ev;
        }

        private string GetDomainDisplay(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");

            return _ev.Domains.Lookup(address).ToString();
        }

        public void Add(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");

            // A false result from RegisterTokenAgainstAddress selects the "already locked-down"
            // message. The address is looked up for display in both cases.
            Console.WriteLine(Singleton<LockdownRegistry>.Instance.RegisterTokenAgainstAddress(DiagnosticLockdownToken.Instance, address)
                                  ? "Locked-down {0}."
                                  : "{0} is already locked-down.", GetDomainDisplay(address));
        }

        public void Remove(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");
            Console.WriteLine(Singleton<LockdownRegistry>.Instance.DeregisterTokenFromAddress(DiagnosticLockdownToken.Instance, address)
                                  ? "Removed {0} from lock-down."
                                  : "{0} is not already locked-down.", GetDomainDisplay(address));
        }

        public void Toggle(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");

            var tokens = Singleton<LockdownRegistry>.Instance.GetActiveLockdownTokens(address);

            // A null token set counts as no lockdown, so toggling an address with nothing
            // registered adds the diagnostic token. Other tokens on the same address play no part
            // in the choice.
            if (tokens != null && tokens.Contains(DiagnosticLockdownToken.Instance))
            {
                Remove(address);
            }
            else
            {
                Add(address);
            }
        }

        //---------------------------------------------------<< nested types >>-----------------------------------------

        #region Nested type: DiagnosticLockdownToken

        private sealed class DiagnosticLockdownToken : RoutingLockdownToken
        {
            /// <summary>
            /// One shared instance is passed to every registry call and to Contains, so adding,
            /// removing and testing all use the same token object.
            /// </summary>
            public static readonly DiagnosticLockdownToken Instance = new DiagnosticLockdownToken();

            public DiagnosticLockdownToken() : base(false) { }

            public override string DisplayName => "DiagnosticLockdown";
        }

        #endregion
    }
}
