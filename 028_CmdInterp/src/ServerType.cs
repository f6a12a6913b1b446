/*
 * Holds a default page size, two generic delegate shapes for filtering and fetching results, and
 * an extension method that prints an array through a caller-supplied callback. ChangeCondition
 * loops over pages, prompting through ReadPromptAnswer before each one when paging applies. It
 * then hands the next items from one shared enumerator to the callback, keeping a one-based count
 * to know when every result has been printed.
 */
namespace PRIRORA.CmdInterp
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Library, containing global constants and helper methods
    /// </summary>
    public static class ServerType
    {
        /// <summary>
        /// Default number of results printed per page
        /// </summary>
        public const int nameInstance = 100;

        /// <summary>
        /// Database maps one sequence to another, and FormList takes such a filter and returns the
        /// resulting array.
        /// </summary>
        public delegate IEnumerable<nameInstance> Database<nameInstance>(IEnumerable<nameInstance> input);

        public delegate handlerHandle[] FormList<handlerHandle>(Database<handlerHandle> filter);

        /// <summary>
        /// Dump an array of results by invoking another callback for each
        /// </summary>
        /// <param name="f"></param>
        /// <param name="handlerHandle"></param>
        /// <param name="childOutput"></param>
        public static void ChangeCondition<nameInstance>( this nameInstance[] f, Action<nameInstance> handlerHandle, int childOutput = ServerType.nameInstance) where nameInstance : class
        {
            Console.WriteLine("Got {0} results.", f.Length);
            if (f.Length == 0)
            {
                return ;
            }

            // Prompts appear only when there are more results than one page holds: 250 results
            // with a page size of 100 are paged, while 80 print without any prompt.
            var paged = f.Length > childOutput;
            var abort = false;

            using (IEnumerator<nameInstance> enumerator = f.AsEnumerable().GetEnumerator())
            {
                // The variable i is the one-based index of the next result. It grows once per
                // handled item and is never reset, so each pass resumes from the same enumerator.
                for (int i = 1;;)
                {
                    if (paged)
                    {
                        while (true)
                        {
                            var from = i;
                            // The range shown stops at the array length, so with 250 results and a
                            // page size of 100 the third prompt reads 201 to 250.
                            var to = Math.Min(f.Length, from + childOutput - 1);
                            Console.Write("Press return to print results {0} to {1} or enter \"q\" to abort: ", from, to);
                            if (ReadPromptAnswer(ref abort))
                            {
                                break;
                            }

                            // Any answer other than an empty line, "q" or end of input repeats the
                            // same prompt.
                            Console.WriteLine("Invalid input...");
                        }

                        if (abort)
                        {
                            break;
                        }
                    }

                    Console.WriteLine();
                    foreach (var item in Utils.FileToken.ReplaceCondition<nameInstance>(Utils.TextFileToken.ReplaceCondition<nameInstance>(enumerator, childOutput)))
                    {
                        handlerHandle(item);
                        i++;
                        if (i > f.Length)
                        {
                            // After the last item, abort ends the outer loop once this page is
                            // done, with no count of remaining results and no further prompt.
                            abort = true;
                        }
                    }

                    if (abort)
                    {
                        break;
                    }

                    // Because i is one past the last printed index, after 100 of 250 results this
                    // prints 150.
                    Console.WriteLine(f.Length - i + 1 + " results remain");
                }
            }
        }

        /// <summary>
        /// Returns true when the answer is accepted, and sets abort when printing should stop: end
        /// of input or a lone lower-case "q" after trimming.
        /// </summary>
        private static bool ReadPromptAnswer(ref bool abort)
        {
            var line = Console.ReadLine();
            if (line == null)
            {
                // At end of input no further answer can arrive, so printing stops.
                abort = true;
                return true;
            }

            // Only a truly empty line continues; a line of spaces trims to nothing, fails the "q"
            // test and is rejected.
            if (line.Length == 0)
            {
                return true;
            }

            var value = line.Trim();
            if (value.Length == 1 && value[0] == 'q')
            {
                abort = true;
                return true;
            }

            return false;
        }
    }
}
