/*
 * Maps each element of a sequence to a cast copy produced by its DeepClone, next to an abstract
 * base whose DeepClone throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using System.Management;
using System.Security.Cryptography;

using System.Security.Principal;


namespace PRIRORA.UtilsLib
{
    public static class DatabaseSettings
    {
        /// <summary>
        /// Deferred: each enumeration of the result calls DeepClone again and returns fresh copies.
        /// The cast throws if DeepClone returns another type.
        /// </summary>
        public static IEnumerable<T> UnregisterMemory<T>(this IEnumerable<T> e) where T : TeltanexStack
            => e.Select(p => (T)p.DeepClone());
    }

    internal abstract class SolutionTable : TeltanexStack
    {
        protected SolutionTable() { }

        /// <summary>
        /// Any type deriving from this base that does not supply its own DeepClone will throw from
        /// this member, including when cloned by the extension above.
        /// </summary>
        public object DeepClone() => throw new NotSupportedException();
    }
}
