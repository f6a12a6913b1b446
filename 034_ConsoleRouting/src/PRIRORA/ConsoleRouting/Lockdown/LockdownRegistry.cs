/*
 * Keeps a process-wide map from domain addresses to the sets of tokens that hold each address in
 * routing lockdown, guarded by a non-recursive reader/writer lock. Registering and deregistering
 * change only the entry for the exact address. Queries match every key that EqualsOrNests the
 * given address and skip tokens that ask to be suspended while the project state monitor reports a
 * load or clear. The monitor must be registered before any query, because the queries dereference
 * it. When the domains manager announces that a domain is being deregistered, that domain's entry
 * is dropped.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace PRIRORA.ConsoleRouting.Lockdown
{
    public class LockdownRegistry : Singleton<LockdownRegistry>
    {
        public LockdownRegistry()
        {
            m_domainSite  = CoreComponentsImporter.DomainsManager;
            // The subscription ties the registry's entries to the lifetime of the domains, so a
            // removed domain leaves no stale entry.
            m_domainSite.DomainToBeDeregistered += OnDomainToBeDeregistered;
        }

        public void RegisterProjectStateMonitor(IRoutingLockdownProjectStateMonitor monitor)
        {
            // The monitor can be set only once. A second call trips the assert.
            PriroraAssert.Assert(m_projectStateMonitor == null,
                             $"{nameof(m_projectStateMonitor)} has already been set.");

            m_projectStateMonitor = monitor;
        }

        /// <summary>
        /// Returns a copy taken under the lock. The HashSet values are copies too and do not
        /// change with the registry.
        /// </summary>
        public Dictionary<Address, HashSet<RoutingLockdownToken>> AllTokensByAddress
        {
            get
            {
                // Taking the read lock lets the copy run alongside other readers while writers
                // wait.
                using (m_lock.Read())
                {
                    return m_tokensByAddress.ToDictionary(pair => pair.Key,
                                                          pair => new HashSet<RoutingLockdownToken>(pair.Value));
                }
            }
        }

        /// <summary>
        /// Returns true if any entry whose key EqualsOrNests the address has at least one token
        /// that is not suspended. If the only token on a matching key opts into suspension and a
        /// load is in progress, the result is false.
        /// </summary>
        public bool AddressIsUnderLockdown
            (Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked);

            using (m_lock.Read())
            {
                // The monitor is read once per call, so every token in this query is judged
                // against the same load state.
                bool shouldSuspendLockdown = m_projectStateMonitor.IsLoadOrClearInProgress;
                
                return m_tokensByAddress
                    .Where(pair => pair.Key.EqualsOrNests(address))
                    .Select(pair => pair.Value)
                    .Any(tokens => tokens.Any(token => !IsSuspended(token, shouldSuspendLockdown)));
            }
        }

        /// <summary>
        /// Distinct removes a token that appears on several matching keys. The method returns null,
        /// not an empty set, when no token survives the filter.
        /// </summary>
        public HashSet<RoutingLockdownToken> GetActiveLockdownTokens(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked);

            using (m_lock.Read())
            {
                bool shouldSuspendLockdown = m_projectStateMonitor.IsLoadOrClearInProgress;

                var tokens = m_tokensByAddress
                             .Where(pair => pair.Key.EqualsOrNests(address))
                             .SelectMany(pair => pair.Value)
                             .Distinct()
                             .Where(token => !IsSuspended(token, shouldSuspendLockdown))
                             .ToArray();

                return tokens.Length == 0
                    ? null
                    : new HashSet<RoutingLockdownToken>(tokens);
            }
        }

        /// <summary>
        /// A token is suspended only when a load or clear is in progress and the token opted in. In
        /// every other case it counts as active.
        /// </summary>
        private bool IsSuspended(RoutingLockdownToken token,
                                 bool shouldSuspendLockdown) 
            => shouldSuspendLockdown && token.SuspendLockdownOnProjectLoadAndClear;

        private static readonly SeverityTraceSource Log 
            = new SeverityTraceSource($"{nameof(ConsoleRouting)}.{nameof(Lockdown)}.{nameof(LockdownRegistry)}",
                                      SourceLevels.Information);

        public bool RegisterTokenAgainstAddress(RoutingLockdownToken token, Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked);
            PriroraAssert.Assert(token != null);
            
            // The domain check runs before the write lock is taken, and an unknown address throws
            // instead of returning false.
            if (m_domainSite.GetDomain(address) == null)
            {
                throw new ArgumentException("Address does not correspond to a valid domain", nameof(address));
            }

            using (m_lock.Write())
            {
                var tokens = m_tokensByAddress.TryGetValueOrDefault(address);

                if (tokens != null)
                {
                    Log.TraceEvent(TraceEventType.Verbose, 0, $"{m_domainSite.Lookup(address)} is already under lock-down, now additionally on account of {token}.");
                    
                    // HashSet.Add returns false when the token is already present, so registering
                    // the same token twice reports false and changes nothing.
                    return tokens.Add(token);
                }
                
                Log.TraceEvent(TraceEventType.Verbose, 0, $"{m_domainSite.Lookup(address)} is now under lock-down on account of {token}.");
                
                m_tokensByAddress[address] = new HashSet<RoutingLockdownToken> { token };
                
                return true;
            }
        }
       
        public bool DeregisterTokenFromAddress(RoutingLockdownToken token, Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked);
            PriroraAssert.Assert(token != null);
            
            using (m_lock.Write())
            {
                var tokens = m_tokensByAddress.TryGetValueOrDefault(address);
                
                if (tokens == null || !tokens.Remove(token))
                {
                    return false;
                }

                // An empty set is removed together with its key, so every entry in the map holds
                // at least one token.
                if (tokens.Count == 0)
                {
                    Log.TraceEvent(TraceEventType.Verbose, 0, 
                                   $"{m_domainSite.Lookup(address)} is no longer under lock-down (last token was {token}).");
                    
                    m_tokensByAddress.Remove(address);
                }
                else
                {
                    Log.TraceEvent(TraceEventType.Verbose, 0, 
                                   $"{m_domainSite.Lookup(address)} is still under lock-down, but no longer on account of {token}.");
                }

                return true;
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling method's name, so the log lines show what
        /// triggered the drop.
        /// </summary>
        public void DropAllTokens([CallerMemberName] string caller = null)
        {
            using (m_lock.Write())
            {
                // The early return avoids writing log entries when nothing is locked down.
                if (m_tokensByAddress.Count == 0)
                {
                    return;
                }

                // Each set is cleared as well as the map.
                foreach (var pair in m_tokensByAddress)
                {
                    Log.TraceEvent(TraceEventType.Information, 0, 
                                  $"Dropped {m_domainSite.Lookup(pair.Key)} from routing lock-down ({caller}).");
                    
                    pair.Value.Clear();
                }

                m_tokensByAddress.Clear();
            }
        }

        private void DropAddress(Address address)
        {
            PriroraAssert.Assert(address != Address.FullyMasked);
            using (m_lock.Write())
            {
                // The entry is removed whatever tokens it holds, and a log line is written only if
                // an entry existed.
                if (m_tokensByAddress.Remove(address))
                {
                    Log.TraceEvent(TraceEventType.Verbose, 0, 
                                   $"Dropped {m_domainSite.Lookup(address)} from lock-down.");
                }
            }
        }

        private void OnDomainToBeDeregistered(object            sender, 
                                              RegistrationEventArgs<Address> args) 
            => DropAddress(args.Item);
        
        /// <summary>
        /// With NoRecursion, taking the lock again on a thread that already holds it throws. Code
        /// that runs under the lock must therefore not call back into the registry's public
        /// methods.
        /// </summary>
        private readonly ReaderWriterLockSlim m_lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        
        private readonly Dictionary<Address, HashSet<RoutingLockdownToken>> m_tokensByAddress 
            = new Dictionary<Address, HashSet<RoutingLockdownToken>>();
        
        private readonly DomainsManager                      m_domainSite;
        /// <summary>
        /// This field is not readonly because it is filled by RegisterProjectStateMonitor after
        /// construction.
        /// </summary>
        private          IRoutingLockdownProjectStateMonitor m_projectStateMonitor;

    }
}
