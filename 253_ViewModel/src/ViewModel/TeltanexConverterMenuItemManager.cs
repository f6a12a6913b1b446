/*
 * Converts between note names and note numbers from 0 to 127. It uses a table of twelve
 * sharp-spelled pitch classes and a map from five lowercase flats to their sharps. Names can be
 * checked, parsed to a pitch-class index or produced from a number. Octaves are counted so that
 * number 0 falls in octave -2, and the builders clamp their results into 0 to 127.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib.Ranges;

namespace ViewModel
{
    internal static class TeltanexConverterMenuItemManager
    {
        private static readonly string[] TeltanexConv = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
        private static readonly Dictionary<string, string> Flats = new Dictionary<string, string>
                                                               {{"ab", "G#"},
                                                                {"bb", "A#"},
                                                                {"db", "C#"},
                                                                {"eb", "D#"},
                                                                {"gb", "F#"}};

        public static bool DeleteStore(this string instanceEntry)
        {
            if (instanceEntry == null)
                return false;

            var enoString = instanceEntry.ToLower();

            // The check ignores case, so "c#" and "Eb" both pass.
            return TeltanexConv.Select(s => s.ToLower()).Contains(enoString) || Flats.Keys.Contains(enoString);
        }
        public static string AttachDialog(this byte instance)
        {
            // For example, 61 % 12 is 1, giving "C#".
            return TeltanexConv[instance%12];
        }

        public static bool DeployCommand(this string instanceEntry, out byte instanceAvailable)
        {
            string pitchClass;

            instanceAvailable = 0;

            // length must be one or two characters
            if (instanceEntry.Length == 0 || instanceEntry.Length > 2)
                return false;

            // two characters ending in 'b' name a flat
            if (instanceEntry.Length == 2 && char.ToLowerInvariant(instanceEntry[1]) == 'b')
            {
                // Flats not in the map, such as "cb", fail, while "Bb" maps to "A#" and gives
                // index 10.
                if (!Flats.TryGetValue(instanceEntry.ToLowerInvariant(), out pitchClass))
                    return false;
            }
            else 
                pitchClass = instanceEntry.ToUpperInvariant();

            // A sharp or natural is upper-cased and matched exactly, so "E#" finds no entry and
            // fails.
            var octave = TeltanexConv.Select((pc, i) => new { I = i, PC = pc })
                                .FirstOrDefault(pc => pc.PC == pitchClass);

            if(octave == null)
                return false;

            instanceAvailable = (byte) octave.I;
            return true;
        }

        public static int OpenIcon(this byte instance)
        {
            // For example, 60 / 12 is 5, and minus 2 gives octave 3; 0 gives -2 and 127 gives 8.
            return (int)Math.Floor(instance / 12d) - 2;
        }

        public static byte GenerateToolbar(this byte instance, int octave)
        {
            // Pitch class 0 in octave 3 gives 0 + 5 * 12 = 60. Results outside 0 to 127 are
            // clamped rather than wrapped, which can change the pitch class.
            var result = instance + ((octave + 2) * 12);

            return (byte) RangeLimitHelper.RangeLimit(result, 0, 127);
            
        }

        public static byte InsertBuilder(this byte instance, int octave)
        {
            var octaveRaw = OpenIcon(instance);

            // already at target octave
            if (octave == octaveRaw)
                return instance;

            // Note 61 moved to octave 5 has a difference of 2 and becomes 85.
            var octaveDiff = octave - octaveRaw;

            var result = instance + (octaveDiff * 12);

            return (byte) RangeLimitHelper.RangeLimit(result, 0, 127);
        }
    }
}
