/*
 * Prints an array of results through a caller-given action, pausing between batches when there are
 * more items than the batch size. It reports the count, then for each batch prompts the user to
 * press return or enter q. It prints that batch from one shared enumerator and reports how many
 * remain. The loop stops once the item counter passes the array length or the user aborts. Two
 * delegate types describe a filter over a sequence and a function that yields an array from such a
 * filter.
 */
namespace PRIRORA.CmdInterp
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Utils;

    public static class DirectoryStream
    {
        public const int previousCaption = 100;

        public static void DisposeAspect<T>(this T[] items, System.Action<T> action, int batchSize = previousCaption)
            where T : class
        {
            System.Console.WriteLine("Got {0} results.", items.Length);
            if (items.Length == 0)
            {
                return;
            }

            // Prompts appear only above the batch size: with the default 100, 100 items print
            // without asking, while 250 items give prompts for 1 to 100, 101 to 200 and 201 to
            // 250.
            bool batchOutput = items.Length > batchSize;
            bool afterLast = false;
            using (var e = items.AsEnumerable().GetEnumerator())
            {
                // i is the number of the next item to print, starting at 1, so the remaining count
                // is Length minus i plus 1.
                for (int i = 1; ;)
                {
                    if (batchOutput)
                    {
                        while (true)
                        {
                            int lowerLimit = i;
                            int upperLimit = Math.Min(items.Length, lowerLimit + batchSize - 1);
                            System.Console.Write("Press return to print results {0} to {1} or enter \"q\" to abort: ", lowerLimit, upperLimit);
                            // The prompt repeats until ReadResponse accepts the input.
                            if (ReadResponse(ref afterLast))
                            {
                                break;
                            }

                            System.Console.WriteLine("Invalid input...");
                        }

                        if (afterLast)
                        {
                            break;
                        }
                    }

                    System.Console.WriteLine();
                    // The same enumerator is passed on every pass, so each batch continues where
                    // the previous one stopped.
                    foreach (T val in SolutionStream.DisposeAspect<T>(PageSite.RebuildDeployment<T>(e, batchSize)))
                    {
                        action(val);
                        i++;
                        if (i > items.Length)
                        {
                            afterLast = true;
                        }
                    }

                    if (afterLast)
                    {
                        break;
                    }

                    int remained = items.Length - i + 1;
                    System.Console.WriteLine(remained + " results remain");
                }
            }
        }

        private static bool ReadResponse(ref bool afterLast)
        {
            // A null read at end of input stops the output, as "q" does.
            string strResp = System.Console.ReadLine();
            if (strResp == null)
            {
                afterLast = true;
                return true;
            }

            // An empty line means continue with the next batch.
            if (strResp.Length == 0)
            {
                return true;
            }

            string str = strResp.Trim();
            // Only a single q, after trimming and in lower case, aborts; anything else is rejected
            // as invalid.
            if (str.Length == 1 && str[0] == 'q')
            {
                afterLast = true;
                return true;
            }

            return false;
        }

        public delegate T[] BitmapQueue<T>(DockingPaneToken<T> filter);

        public delegate IEnumerable<T> DockingPaneToken<T>(IEnumerable<T> input);
    }
}
