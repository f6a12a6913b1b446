/*
 * Extension methods that return a new list with one component type moved to the front: Surface
 * entries for PrintStub, Mixer entries for DisconnectAspect. Where keeps the input order inside
 * each group, and the input list is not changed. For example, [Mixer A, Surface B, Mixer C]
 * becomes [B, A, C] with PrintStub and [A, C, B] with DisconnectAspect. A null list makes Where
 * throw ArgumentNullException.
 */
using System.Collections.Generic;
using System.Linq;

namespace Project
{
    public static class SymbolLayoutServerLayout
    {
        public static List<WindowDictionaryServerLayout> PrintStub(this List<WindowDictionaryServerLayout> symbols)
        {
            List<WindowDictionaryServerLayout> alt = new List<WindowDictionaryServerLayout>();
            // The list is scanned twice, once per group, and each entry lands in exactly one of
            // the two groups.
            alt.AddRange(symbols.Where(u => u.Details.Type == PRIRORA.NetworkTypes.ComponentType.Surface));
            alt.AddRange(symbols.Where(u => u.Details.Type != PRIRORA.NetworkTypes.ComponentType.Surface));

            return alt;
        }

        public static List<WindowDictionaryServerLayout> DisconnectAspect(this List<WindowDictionaryServerLayout> symbols)
        {
            List<WindowDictionaryServerLayout> alt = new List<WindowDictionaryServerLayout>();
            alt.AddRange(symbols.Where(u => u.Details.Type == PRIRORA.NetworkTypes.ComponentType.Mixer));
            alt.AddRange(symbols.Where(u => u.Details.Type != PRIRORA.NetworkTypes.ComponentType.Mixer));

            return alt;
        }
    }
}
