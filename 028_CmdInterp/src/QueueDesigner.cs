/*
 * Pages through an array and calls an action on each item in batches of batchSize. When more than
 * one batch is needed, each batch comes after a console prompt, where Enter continues and q or end
 * of input stops. One enumerator over the array is shared by all batches. offset holds the 1-based
 * number of the next item, and done ends the outer loop either at the last item or on abort.
 */
using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;
using System.Linq;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Utility to present a larger set of search results in chunks.
    /// </summary>
    public static class QueueDesigner
    {
        public const int DefaultBatchSize = 100;

        /// <summary>
        /// Utility to present a larger set of arbitrary items in chunks. This facilitates the presentation
        /// of large amounts of data.
        /// </summary>
        /// <param name="list">the items to present</param>
        /// <param name="batchSize">the number of results to display at a time</param>
        /// <param name="action">The action to be performed on each item.</param>
        /// <typeparam name="T">the contained data type</typeparam>
        public static void TestStream<T>(this T[] list, Action<T> action, int batchSize = DefaultBatchSize) where T : class
        {
            Console.WriteLine("Got {0} results.", list.Length);

            if (list.Length == 0)
            {
                return;
            }

            // A list that fits in one batch is printed with no prompt at all.
            var needPrompt = list.Length > batchSize;
            var done = false;
            using (var parent = list.AsEnumerable().GetEnumerator())
            {
                var offset = 1;
                while (!done)
                {
                    if (needPrompt)
                    {
                        while (true)
                        {
                            var start = offset;
                            // For 250 items and a batch size of 100, the prompts read 1 to 100,
                            // 101 to 200 and 201 to 250, since end is capped at the list length.
                            var end = Math.Min(list.Length, start + batchSize - 1);
                            Console.Write("Press return to print results {0} to {1} or enter \"q\" to abort: ", start, end);
                            if (DetachBookmark(ref done))
                            {
                                break;
                            }

                            Console.WriteLine("Invalid input...");
                        }

                        if (done)
                        {
                            break;
                        }
                    }
                    
                    Console.WriteLine();
                    // The shared enumerator and batchSize are handed to the helpers on every pass;
                    // offset, not the helpers, decides when the list is finished.
                    foreach (var item in ProcessEventArgsStubLoader.TestStream(DialogInfoStubLoader.ConnectWindow(parent, batchSize)))
                    {
                        action(item);
                        ++offset;
                        // After the last item, offset is list.Length + 1, which sets done and
                        // skips the remaining-count message.
                        if (offset > list.Length)
                        {
                            done = true;
                        }
                    }

                    if (done)
                    {
                        break;
                    }

                    var remainingCount = list.Length - offset + 1;
                    Console.WriteLine(remainingCount + " results remain");
                }
            }

            return;
        }


        public delegate IEnumerable<T> ClientResolver<T>(IEnumerable<T> input);

        public delegate T[] DockingPaneProvider<T>(ClientResolver<T> filter);

        /// <summary>
        /// Reads one reply: null (end of input) or a trimmed single q sets operation to abort, and
        /// an empty line continues. Anything else, including Q or spaces only, returns false so the
        /// caller prints the prompt again.
        /// </summary>
        private static bool DetachBookmark(ref bool operation)
        {
            var line = Console.ReadLine();
            if (line == null)
            {
                operation = true;
                return true;
            }

            if (line.Length == 0)
            {
                return true;
            }

            var manager = line.Trim();
            if (manager.Length == 1 && manager[0] == 'q')
            {
                operation = true;
                return true;
            }

            return false;
        }
    }
}
