/*
 * Prints an array of results through a caller's action, paging with console prompts when there are
 * more results than the page size. PublishDirectory keeps one enumerator over the array for all
 * pages and counts handled items in k, which drives the prompt range, the remaining count and the
 * end of the loop. ReadPageResponse decides whether an answer to a prompt continues, aborts or
 * must be asked again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
    public static class TreeNodeTable
    {
        #region Public Delegates
        public delegate IEnumerable<TValue> PartitionSite<TValue>(IEnumerable<TValue> input);

        public delegate TValue[] ActionProvider<TValue>(PartitionSite<TValue> filter);

        #endregion

        #region Public Constants
        /// <summary>
        /// Default page size for PublishDirectory.
        /// </summary>
        public const int sessionPosition = 100;

        #endregion

        #region Public Methods

        public static void PublishDirectory<TValue>(this TValue[] results, Action<TValue> action, int pageSize = sessionPosition) where TValue : class
        {
            Console.WriteLine("Got {0} results.", results.Length);
            if (results.Length == 0)
            {
                return;
            }

            // When results are no more than pageSize, no prompt is ever shown.
            bool pageMode = results.Length > pageSize;
            bool exitLoop = false;
            using (var files = results.AsEnumerable().GetEnumerator())
            {
                // k is the 1-based index of the next result, so it passes results.Length right
                // after the last one is handled, which sets exitLoop.
                int k = 1;
                while (true)
                {
                    if (pageMode)
                    {
                        while (true)
                        {
                            int first = k;
                            // The range is clamped at the end: with 250 results, pages of 100 and
                            // k at 201, the prompt reads 201 to 250.
                            int last = Math.Min(results.Length, first + pageSize - 1);
                            Console.Write("Press return to print results {0} to {1} or enter \"q\" to abort: ",
                                first, last);
                            // The prompt repeats until the response is valid. A closed input
                            // stream aborts paging.
                            if (ReadPageResponse(ref exitLoop))
                            {
                                break;
                            }

                            Console.WriteLine("Invalid input...");
                        }

                        // Both q and end of input abort before the page is printed.
                        if (exitLoop)
                        {
                            break;
                        }
                    }

                    Console.WriteLine();
                    // The enumerator created above is passed on every pass instead of a new one,
                    // so items already handled are not started over.
                    foreach (TValue res in files.DisposeMenu(pageSize).PublishDirectory())
                    {
                        action(res);
                        ++k;
                        if (k > results.Length)
                        {
                            exitLoop = true;
                        }
                    }

                    if (exitLoop)
                    {
                        break;
                    }

                    // k is one past the last printed index, so one is added back to count what
                    // is left.
                    int remaining = results.Length - k + 1;
                    Console.WriteLine(remaining + " results remain");
                }
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// An empty line continues paging, and "q" (surrounding spaces allowed) or end of input
        /// sets abort. These count as valid, while anything else does not.
        /// </summary>
        private static bool ReadPageResponse(ref bool abort)
        {
            string line = Console.ReadLine();
            if (line == null)
            {
                abort = true;
                return true;
            }

            if (line.Length == 0)
            {
                return true;
            }

            // Only a lone lowercase q aborts; Q or quit counts as invalid and the prompt repeats.
            string input = line.Trim();
            if (input.Length == 1 && input[0] == 'q')
            {
                abort = true;
                return true;
            }

            return false;
        }

        #endregion
    }
}
