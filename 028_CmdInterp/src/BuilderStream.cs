/*
 * Prints an array through a caller's callback, one page at a time. RemoveToolbox reports the
 * count, returns at once when the array is empty, and prompts only when the array is longer than
 * the page size. Before each page, UncheckSymbol reads the reply. Each pass hands the shared
 * enumerator and the page size to PluginToken.UnregisterMemory, passes the result through
 * ConditionFactory.UnregisterMemory and gives each item to the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// General filter helpers
    /// </summary>
    public static class BuilderStream
    {
        /// <summary>
        /// A filter maps one sequence to another; ConnectionQueue produces an array from such a
        /// filter.
        /// </summary>
        public delegate IEnumerable<T> BookmarkDesigner<T>(IEnumerable<T> input);
        public delegate T[] ConnectionQueue<T>(BookmarkDesigner<T> filter);

        public const int handlerCount = 100;

        /// <summary>
        /// Prints the contents of the enumerable in pages
        /// </summary>
        public static void RemoveToolbox<T>(this T[] f, Action<T> generatorCollection, int userDataAvailable = handlerCount)
            where T : class
        {
            Console.WriteLine("Got {0} results.", f.Length);
            if (f.Length == 0) return;
            bool paging = f.Length > userDataAvailable;
            bool stop = false;
            using (var enm = f.AsEnumerable().GetEnumerator())
            {
                // n is one more than the number of items printed so far, which is also the first
                // number of the next page.
                int n = 1;
                while (true)
                {
                    if (paging)
                    {
                        while (true)
                        {
                            int start = n;
                            // With 250 items and pages of 100, the prompts read 1 to 100, 101 to
                            // 200 and 201 to 250, with Math.Min capping the last one.
                            int end = Math.Min(f.Length, start + userDataAvailable - 1);
                            Console.Write("Press return to print results {0} to {1} or enter \"q\" to abort: ", start, end);
                            // Repeats the prompt until the input is empty or "q"; end of input
                            // aborts like "q".
                            if (UncheckSymbol(ref stop)) break;
                            Console.WriteLine("Invalid input...");
                        }
                        if (stop) return;
                    }
                    Console.WriteLine();
                    foreach (var d in ConditionFactory.UnregisterMemory(PluginToken.UnregisterMemory(enm, userDataAvailable)))
                    {
                        generatorCollection(d);
                        n++;
                        // Printing the last item ends the outer loop after this pass, so no prompt
                        // appears for an empty page.
                        if (n > f.Length)
                        {
                            stop = true;
                        }
                    }
                    if (stop)
                        return;
                    Console.WriteLine((f.Length - n + 1) + " results remain");
                }
            }
        }

        /// <summary>
        /// Returns true for accepted input; sets the flag for "q" after trimming or at end of input.
        /// </summary>
        static bool UncheckSymbol(ref bool handlerCount)
        {
            var line = Console.ReadLine();
            if (line == null)
            {
                handlerCount = true;
                return true;
            }
            // An empty line is accepted before trimming, so a line of only spaces trims to empty,
            // returns false and counts as invalid; the "q" check is case-sensitive.
            if (line.Length == 0)
                return true;
            string m_input_supreme = line.Trim();
            if (m_input_supreme.Length == 1 && m_input_supreme[0] == 'q')
            {
                handlerCount = true;
                return true;
            }
            return false;
        }
    }
}
