/*
 * Holds two fixed 64-bit identifiers, each built once from an eight-byte array, and exposes them
 * as a sequence.
 */
using System.Collections.Generic;
using SolteRen;

namespace ZenleLin.Driver
{
    internal static class DeviceEventArgsSymbolSite
    {
        private static readonly Id64 _lambdaContent = new Id64(new byte[]
        {
                0, 
                0, 
                0, 
                0, 
                6, 
                45, 
                21, 
                17
        });

        private static readonly Id64 _optionsInstance = new Id64(new byte[]
        {
                0, 
                0, 
                0, 
                0, 
                6, 
                45, 
                147, 
                33
        });

        /// <summary>
        /// An iterator, so the two shared instances are yielded afresh, in the same order, on each
        /// enumeration.
        /// </summary>
        public static IEnumerable<Id64> ChangeMemory
        {
            get
            {
                yield return _lambdaContent;
                yield return _optionsInstance;
            }
        }
    }
}
