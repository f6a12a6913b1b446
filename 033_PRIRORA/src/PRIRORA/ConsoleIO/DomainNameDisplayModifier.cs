/*
 * Shortens domain name text by replacing whole space-separated words from a fixed table, then
 * replacing whole phrases from a second table.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;

namespace PRIRORA.ConsoleIO
{
    public static class DomainNameDisplayModifier
    {
        private static readonly Dictionary<string, string> domainMappings = new Dictionary<string, string>
        {
            {"Analogue", "An"},
            {"Input", "In"},
            {"Output", "Out"},
            {"Channel", "Ch"},
            {"Talkback", "TB"},
            {"Record", "Rec."},
        };

        //Special abbreviations which are whole words
        private static readonly Dictionary<string, string> specialAbbreviations = new Dictionary<string, string>()
        {
            {"Effects Rack", "FX"}
        };

        public static string TryAbbreviate(string domainName)
        {
            int i = 0;
            // Splitting on single spaces and rejoining keeps every piece, so empty pieces from
            // doubled spaces survive; a null input throws here.
            string[] names = domainName.Split(' ');
            int len = names.Length;
            var s = new System.Text.StringBuilder();
            foreach (string name in names)
            {
                int index = i++;
                s.Append(CheckComponent(name));
                if (len > 1 && i > 0 && index < len - 1)
                    s.Append(" ");
            }
            string output = s.ToString();
            // Phrase replacement runs on the already abbreviated text, so its keys must not
            // contain mapped words; e.g. "Effects Rack Input" becomes "Effects Rack In", then "FX
            // In".
            foreach (string key in specialAbbreviations.Keys)
            {
                if (output.Contains(key))
                {
                    output = output.Replace(key, specialAbbreviations[key]);
                }
            }
            return output;
        }

        private static string CheckComponent(string c)
        {
            string converted;
            // Lookups are case-sensitive, so "input" stays unchanged.
            if (!domainMappings.TryGetValue(c, out converted))
                return c;
            return converted;
        }
    }
}
