/*
 * Changes routing lockdown from the console by registering or deregistering one private token
 * against a domain address in the LockdownRegistry singleton, and prints a line about each result.
 * Every edit uses the same DiagnosticLockdownToken instance, so console edits never add or remove
 * tokens placed by other causes; a domain can stay locked down after Remove if other tokens
 * remain. Toggle looks for that token among the address's current tokens and hands off to Remove
 * or Add.
 */
using System;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
    internal sealed class LockdownEditor
    {
        #region Attributes

        private readonly NetManager netManager;

        #endregion Attributes

        #region Constructors

        internal LockdownEditor(NetManager netManager)
        {
            this.netManager = netManager;
        }

        #endregion Constructors

        #region Methods

        private string GetDomainString(Address address)
        {
            // The printed name is the ToString of whatever the domain lookup returns for the
            // address.
            PriroraAssert.Assert(address != Address.FullyMasked, $"{nameof(address)} != {nameof(Address)}.{nameof(Address.FullyMasked)}");
            return netManager.Domains.Lookup(address).ToString();
        }

        public void Add(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked, $"{nameof(address)} != {nameof(Address)}.{nameof(Address.FullyMasked)}");
            // The registry's boolean result picks the message, so adding an address that already
            // holds the diagnostic token prints "is already locked-down" and changes nothing.
            Console.WriteLine(Singleton<LockdownRegistry>.Instance.RegisterTokenAgainstAddress(DiagnosticLockdownToken.Instance, address) ? "Locked-down {0}." : "{0} is already locked-down.", GetDomainString(address));
        }

        public void Remove(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked, $"{nameof(address)} != {nameof(Address)}.{nameof(Address.FullyMasked)}");
            // A false result from deregistration means the diagnostic token was not held, and it
            // prints "is not already locked-down" even if other tokens lock the domain.
            Console.WriteLine(Singleton<LockdownRegistry>.Instance.DeregisterTokenFromAddress(DiagnosticLockdownToken.Instance, address) ? "Removed {0} from lock-down." : "{0} is not already locked-down.", GetDomainString(address));
        }

        public void Toggle(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked, $"{nameof(address)} != {nameof(Address)}.{nameof(Address.FullyMasked)}");
            var lockdownTokens = Singleton<LockdownRegistry>.Instance.GetLockdownTokens(address);
            // A null token set is treated as having no diagnostic token, so Toggle adds it; only
            // the diagnostic token is looked for, so other tokens never cause a removal.
            if (lockdownTokens != null && lockdownTokens.Contains(DiagnosticLockdownToken.Instance))
            {
                Remove(address);
            }
            else
            {
                Add(address);
            }
        }
        #endregion Methods

        #region Nested Types

        /// <summary>
        /// The single instance is the only token this editor ever registers, so every console-made
        /// lockdown shares one identity in the registry.
        /// </summary>
        private sealed class DiagnosticLockdownToken : RoutingLockdownToken
        {
            public static readonly DiagnosticLockdownToken Instance = new DiagnosticLockdownToken();

            #region Properties

            public override string DisplayName
            {
                // LockdownReporter uses this text as the header of the token's column.
                get { return "DiagnosticLockdown"; }
            }

            #endregion Properties
        }
        #endregion Nested Types
    }
}
