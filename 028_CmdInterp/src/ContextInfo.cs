/*
 * Prints a result array to the console, in pages when it holds more items than the page size, and
 * hands each item to a caller's callback. CloneDevice reports the count, asks before each page
 * with SelectPartition, and draws each batch from one enumerator over the array. The index of the
 * next item, counted from 1, drives the prompt range, the end test and the count of results left.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Represents extensions for paged output of results.
    /// </summary>
    public static class ContextInfo
    {
        /// <summary>
        /// Selects a subset of an enumerable set.
        /// </summary>
        /// <typeparam name="wrapperList"></typeparam>
        /// <param name="input">Enumerable set to select from.</param>
        /// <returns>Subset of <paramref name="input"/>.</returns>
        public delegate IEnumerable<wrapperList> MethodEventArgs<wrapperList>(IEnumerable<wrapperList> input);

        /// <summary>
        /// Selects an array of results using a filter.
        /// </summary>
        /// <param name="filter">Selection filter.</param>
        public delegate wrapperList[] PaneToken<wrapperList>(MethodEventArgs<wrapperList> filter);

        /// <summary>
        /// Default page size, used when the caller gives none.
        /// </summary>
        public const int currentFilter = 100;

        public static void CloneDevice<currentFilter>(this currentFilter[] f, Action<currentFilter> wrapperList, int previousMessage = ContextInfo.currentFilter) where currentFilter : class
        {
            Console.WriteLine("Got {0} results.", f.Length);
            if (f.Length == 0)
            {
                return;
            }

            // Prompts appear only when the results don't fit in one page. With 100 results and a
            // page size of 100 there is no prompt.
            bool paged = f.Length > previousMessage;
            bool abort = false;
            // The one enumerator is passed to every batch call, so each batch is drawn from it
            // after the one before.
            using (var enumerator = f.AsEnumerable().GetEnumerator())
            {
                for (int index = 1; ; )
                {
                    if (paged)
                    {
                        // Keeps asking until an empty line or "q"; end of input aborts like "q",
                        // so a closed console ends the output.
                        while (true)
                        {
                            int first = index;
                            // Math.Min keeps the last page from running past the end. For 250
                            // results and pages of 100, the prompts show 1 to 100, 101 to 200,
                            // then 201 to 250.
                            int last = Math.Min(f.Length, first + previousMessage - 1);

                            Console.Write("Press return to print results {0} to {1} or enter \"q\" to abort: ",
                                first, last);

                            if (SelectPartition(ref abort))
                            {
                                break;
                            }
                            Console.WriteLine("Invalid input...");
                        }
                        if (abort)
                        {
                            return;
                        }
                    }
                    Console.WriteLine();
                    foreach (currentFilter item in Utils.TextFileService.RemoveImage(Utils.FileToken.RemoveImage(enumerator, previousMessage)))
                    {
                        wrapperList(item);
                        ++index;
                        // Once the last item has been handled, the outer loop ends after this
                        // batch.
                        if (index > f.Length)
                        {
                            abort = true;
                        }
                    }
                    if (abort)
                    {
                        return;
                    }
                    // After the first page of 250 results, index is 101, so 250 - 101 + 1 = 150
                    // remain.
                    Console.WriteLine(f.Length - index + 1 + " results remain");
                }
            }
        }

        /// <summary>
        /// Returns true when the input is accepted. It also sets the ref flag when the input means
        /// stop, either end of input or a lone "q" after trimming. An empty line continues, and any
        /// other text returns false so the caller asks again.
        /// </summary>
        private static bool SelectPartition(ref bool currentFilter)
        {
            string line = Console.ReadLine();
            if (line == null)
            {
                currentFilter = true;
                return true;
            }
            else if (line.Length == 0)
            {
                return true;
            }
            else
            {
                string trimmed = line.Trim();
                if (trimmed.Length == 1 && trimmed[0] == 'q')
                {
                    currentFilter = true;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
