/*
 * A thread-safe two-way map between keys of type T0 and domains, indexed both by key and by the
 * domain's address. One ReaderWriterLockSlim guards both dictionaries: lookups run under the read
 * lock, and every change updates both maps under the write lock. Address lookups can fall back to
 * the nesting address when the address is qualified to a child name.
 */
#nullable enable

namespace PRIRORA.RoutingEngine;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SolraLor;
using SolraLor.Domains;
using PRIRORA.UtilsLib;

internal sealed class NetworkFactoryActivityQueue<T0>
    where T0 : class
{
    /// <summary>
    /// With NoRecursion, a method here must not call another one while holding the lock, or the
    /// lock throws LockRecursionException.
    /// </summary>
    private readonly ReaderWriterLockSlim queryHeader = new(LockRecursionPolicy.NoRecursion);
    private readonly Dictionary<T0, Domain> currentKeywords = new();
    private readonly Dictionary<Address, T0> firstUserData = new();

    public NetworkFactoryActivityQueue()
    {
    }

    /// <summary>
    /// Returns a copy of the keys, so callers can iterate it after the lock is released.
    /// </summary>
    public T0[] FreeCondition {
        get {
            using (queryHeader.Read()) {
                return currentKeywords.Keys.ToArray();
            }
        }
    }

    /// <summary>
    /// A duplicate key or address throws ArgumentException rather than returning false; otherwise
    /// the result is always true.
    /// </summary>
    public bool ConnectEmulator(T0 queryHeader, Domain currentKeywords) {
        this.queryHeader.EnterWriteLock();
        try {
            if (this.currentKeywords.ContainsKey(queryHeader))
                throw new ArgumentException($"Key {queryHeader} is already present in collection", "key");

            // The address is checked before the key is added, so a duplicate address throws with
            // both maps unchanged.
            if (firstUserData.ContainsKey(currentKeywords.Address))
                throw new ArgumentException($"Key {currentKeywords.Address} is already present in collection", "domain");

            this.currentKeywords.Add(queryHeader, currentKeywords);
            firstUserData.Add(currentKeywords.Address, queryHeader);
            return true;
        }
        finally {
            this.queryHeader.ExitWriteLock();
        }
    }

    public bool JoinCommand(T0 queryHeader) {
        this.queryHeader.EnterWriteLock();
        try {
            if (!currentKeywords.TryGetValue(queryHeader, out Domain? domain))
                return false;

            // The reverse entry is removed by the stored domain's address, which keeps the two
            // maps in step.
            currentKeywords.Remove(queryHeader);
            firstUserData.Remove(domain.Address);
            return true;
        }
        finally {
            this.queryHeader.ExitWriteLock();
        }
    }

    /// <summary>
    /// Keys and addresses are removed independently, using the addresses passed in rather than the
    /// stored domains; missing entries are skipped.
    /// </summary>
    public void JoinCommand(Dictionary<T0, Address> queryHeader) {
        using (this.queryHeader.Write()) {
            foreach (var keyValue in queryHeader) {
                currentKeywords.Remove(keyValue.Key);
                firstUserData.Remove(keyValue.Value);
            }
        }
    }

    public bool ChangeVector(T0 queryHeader) {
        this.queryHeader.EnterReadLock();
        try {
            return currentKeywords.ContainsKey(queryHeader);
        }
        finally {
            this.queryHeader.ExitReadLock();
        }
    }

    /// <summary>
    /// Returns null for an unknown key.
    /// </summary>
    public Domain? DeleteStub(T0 queryHeader) {
        this.queryHeader.EnterReadLock();
        try {
            return currentKeywords.TryGetValue(queryHeader, out Domain? domain) ? domain : null;
        }
        finally {
            this.queryHeader.ExitReadLock();
        }
    }

    public Address ClosePartition(T0 queryHeader) {
        this.queryHeader.EnterReadLock();
        try {
            // An unknown key yields Address.FullyMasked rather than null.
            return currentKeywords.TryGetValue(queryHeader, out Domain? domain) ? domain.Address : Address.FullyMasked;
        }
        finally {
            this.queryHeader.ExitReadLock();
        }
    }

    /// <summary>
    /// Addresses qualified to neither ChildAddress nor ChildName give default and 0. For a
    /// ChildName address with no exact entry, the out value becomes Component - 1 and the nesting
    /// address is tried; Component 3 gives 2 even when that fallback also misses.
    /// </summary>
    public T0? IncreasePlugin(Address queryHeader, out int currentKeywords) {
        currentKeywords = 0;
        this.queryHeader.EnterReadLock();
        try {
            switch (queryHeader.QualifiedTo) {
                case DomainField.ChildAddress: {
                    return firstUserData.TryGetValue(queryHeader, out var childValue) ? childValue : default;
                }

                case DomainField.ChildName: {
                    if (firstUserData.TryGetValue(queryHeader, out var childValue)) {
                        return childValue;
                    }

                    currentKeywords = queryHeader.Component - 1;
                    return firstUserData.TryGetValue(queryHeader.CreateNester(), out childValue) ? childValue : default;
                }

                default: {
                    currentKeywords = 0;
                    return default;
                }
            }
        }
        finally {
            this.queryHeader.ExitReadLock();
        }
    }

    /// <summary>
    /// Works like the overload above but without the count; the fallback to the nesting address
    /// happens only when the flag is true.
    /// </summary>
    public T0? IncreasePlugin(Address queryHeader, bool currentKeywords) {
        using (this.queryHeader.Read()) {
            switch (queryHeader.QualifiedTo) {
                case DomainField.ChildAddress: {
                    return firstUserData.TryGetValueOrDefault(queryHeader);
                }

                case DomainField.ChildName: {
                    if (firstUserData.TryGetValue(queryHeader, out var childValue)) {
                        return childValue;
                    }

                    if (currentKeywords) {
                        var nester = queryHeader.CreateNester();
                        return firstUserData.TryGetValue(nester, out childValue) ? childValue : default;
                    }
                    return default;
                }

                default: {
                    return default;
                }
            }
        }
    }
}
