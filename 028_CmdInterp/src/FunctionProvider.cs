/*
 * Prints an array of results through a per-element callback, in batches of at most
 * displayThreshold, asking before each batch once the array is larger than the threshold.
 * CleanEditor creates one enumerator up front and passes it, with the batch size, to
 * MenuAttribute.LoadCommand and WindowSerializer.LoadCommand in every round. It keeps a 1-based
 * count of the next element to print. TryReadLine handles the prompt reply and sets the shared
 * isEnded flag that ends the loop.
 */
namespace PRIRORA.CmdInterp
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Utils;

    public static class FunctionProvider
    {
        /// <summary>
        /// Default batch size for CleanEditor.
        /// </summary>
        public const int DefaultResultDisplayThreshold = 100;
        public delegate IEnumerable<T> DatabaseOptions<T>(IEnumerable<T> input);
        public delegate TR[] SymbolManager<TR>(DatabaseOptions<TR> filter);

        public static void CleanEditor<T>(
            this T[] self,
            Action<T> funcPerElem,
            int displayThreshold = DefaultResultDisplayThreshold) where T : class
        {
            Console.WriteLine("Got {0} results.", self.Length);
            if (self.Length == 0)
            {
                return;
            }

            // With at most displayThreshold results no prompt is shown.
            var displayThresholded = self.Length > displayThreshold;
            var isEnded = false;
            // The enumerator is created once, outside the loop, so every round passes the same
            // instance.
            using (var e = self.AsEnumerable().GetEnumerator())
            {
                for (var count = 1; ; )
                {
                    if (displayThresholded)
                    {
                        // Repeats the prompt until the reply is empty or "q". End of input
                        // aborts like "q".
                        while (true)
                        {
                            var first = count;
                            // The range is clamped to the array length. With 250 results, a
                            // threshold of 100 and count at 201, the prompt reads 201 to 250.
                            var last = Math.Min(self.Length, first + displayThreshold - 1);
                            Console.Write("Press return to print results {0} to {1} or enter \"q\" to abort: ", first, last);
                            if (TryReadLine(ref isEnded))
                            {
                                break;
                            }

                            Console.WriteLine("Invalid input...");
                        }

                        // Here isEnded means the user entered q or input ended, so nothing more is
                        // printed.
                        if (isEnded)
                        {
                            return;
                        }
                    }

                    Console.WriteLine();
                    foreach (var next in WindowSerializer.LoadCommand(MenuAttribute.LoadCommand(e, displayThreshold)))
                    {
                        funcPerElem(next);
                        ++count;

                        // Count reaching Length + 1 means every element has been passed to
                        // funcPerElem.
                        if (count > self.Length)
                        {
                            isEnded = true;
                        }
                    }

                    if (isEnded)
                    {
                        return;
                    }

                    // Count is one past the last element printed. With 250 results and count at
                    // 101, this prints 150.
                    Console.WriteLine(self.Length - count + 1 + " results remain");
                }
            }
        }

        /// <summary>
        /// Returns true for an empty line, or for "q" with surrounding whitespace or end of input,
        /// which also set isEnded. Only lowercase q aborts.
        /// </summary>
        static bool TryReadLine(ref bool isEnded)
        {
            var input = Console.ReadLine();
            if (input == null)
            {
                isEnded = true;
                return true;
            }

            // The empty check comes before trimming, so a line of only spaces trims to empty and
            // is reported as invalid.
            if (input.Length == 0)
            {
                return true;
            }

            var trimmed = input.Trim();
            if (trimmed.Length == 1 && trimmed[0] == 'q')
            {
                isEnded = true;
                return true;
            }

            return false;
        }
    }
}
