/*
 * Changes an address's lockdown by registering or deregistering one private token, the single
 * DiagnosticLockdownToken instance, in the shared LockdownRegistry. It prints the outcome to the
 * console using the address's domain name. Toggle chooses between Remove and Add by looking for
 * that token, so lockdowns held by other tokens are never added or removed here. Callers must pass
 * a resolved address, since each public method asserts it is not FullyMasked.
 */
using System;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace ConsoleRouting
{
    internal sealed class LockdownManipulator
    {
        #region Private Fields
        
        private readonly NetManager netManager;
        
        #endregion Private Fields

        #region Constructors 
        
        internal LockdownManipulator(NetManager netManager)
        {
            this.netManager = netManager;
        }
        
        #endregion Constructors 

        #region Private Methods
        
        private string GetDomainName(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");
            return ((DomainName) this.netManager.Domains.Lookup(address)).ToString();
        }
        
        #endregion Private Methods

        #region Public Methods
        
        /// <summary>
        /// Locks down the specified address.
        /// </summary>
        public void Add(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");
            // The registry returns a flag for the registration, and false selects the
            // already-locked-down text. The chosen text is a format string whose {0} is filled
            // with the domain name from GetDomainName.
            Console.WriteLine(!Singleton<LockdownRegistry>.Instance.RegisterTokenAgainstAddress(LockdownManipulator.DiagnosticLockdownToken.Instance, address) ? "{0} is already locked-down." : "Locked-down {0}.", (object) this.GetDomainName(address));
        }
        /// <summary>
        /// Deregisters the specified address from lockdown.
        /// </summary>
        public void Remove(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");
            // Mirrors Add: when deregistration returns false, the not-locked-down text is printed;
            // otherwise the removal text is printed.
            Console.WriteLine(!Singleton<LockdownRegistry>.Instance.DeregisterTokenFromAddress(LockdownManipulator.DiagnosticLockdownToken.Instance, address) ? "{0} is not already locked-down." : "Removed {0} from lock-down.", (object) this.GetDomainName(address));
        }
        /// <summary>
        /// Toggles the specified address's lockdown status.
        /// </summary>
        public void Toggle(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked, "address != Address.FullyMasked");
            // The null check comes first because an address with no lockdown has no token set.
            // Only the diagnostic token counts here: an address held by some other token alone is
            // still passed to Add.
            if (Singleton<LockdownRegistry>.Instance.GetLockdownTokens(address) != null && Singleton<LockdownRegistry>.Instance.GetLockdownTokens(address).Contains((RoutingLockdownToken) LockdownManipulator.DiagnosticLockdownToken.Instance))
                this.Remove(address);
            else
                this.Add(address);
        }
        
        #endregion Public Methods

        #region Private Types 
        
        /// <summary>
        /// Add, Remove and Toggle all use one shared instance, so they refer to the same token. Its
        /// DisplayName becomes the column header that LockdownDisplay shows for lockdowns made
        /// through this command.
        /// </summary>
        private sealed class DiagnosticLockdownToken : RoutingLockdownToken
        {
            #region Public Constructors
            
            public DiagnosticLockdownToken()
            {
            }
            
            #endregion Public Constructors

            #region Public Fields
            
            public static readonly LockdownManipulator.DiagnosticLockdownToken Instance = new LockdownManipulator.DiagnosticLockdownToken();
            
            #endregion Public Fields

            #region Public Properties
            
            public override string DisplayName
            {
                get
                {
                    return "DiagnosticLockdown";
                }
            }
            
            #endregion Public Properties
        }
        
        #endregion Private Types
    }
}
