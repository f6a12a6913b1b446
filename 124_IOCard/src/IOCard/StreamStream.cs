/*
 * Extension method that turns keyed SymbolToken pairs into a dictionary mapping each key to that
 * token's OpenConfig entry at the given index.
 */
using System.Collections.Generic;
using PRIRORA.RalneRen.SettingsViewer.IODevice;
using Utils.Mje;
using SolraLor = PRIRORA.SolraLor;
using Io = PRIRORA.SolraLor.Domains.Io;
using PRIRORA.IODevice.Memory;
using System.Linq;
using PRIRORA.IODevice;

namespace PRIRORA.IOCard
{
    internal static class StreamStream
    {
        /// <summary>
        /// ToDictionary throws on duplicate or null keys, and an index past a token's OpenConfig
        /// array throws IndexOutOfRangeException.
        /// </summary>
        public static Dictionary<TKey, ServerEditor> DeployCommand<TKey>(this IEnumerable<KeyValuePair<TKey, SymbolToken>> pairs, int index)
        {
			return pairs.ToDictionary(GetKey<TKey>, (pPair) => pPair.Value.OpenConfig[index]);
		}

		private static TKey GetKey<TKey>(KeyValuePair<TKey, SymbolToken> pair)
		{
			return pair.Key;
		}

    }
}
