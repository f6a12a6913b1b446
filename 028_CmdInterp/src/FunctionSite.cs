using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Extends arrays to display a static number of items at a time.
    /// </summary>
    public static class ResultOutput
    {
        #region delegates
        /// <summary>
        /// Applies a filter and returns the resulting items as an array.
        /// </summary>
        /// <typeparam name="T">Type of the items.</typeparam>
        /// <param name="filter">Filter to apply.</param>
        /// <returns>The filtered items.</returns>
        public delegate T[] GetResults<T>(Filter<T> filter);

        /// <summary>
        /// Filters a sequence of items.
        /// </summary>
        /// <typeparam name="T">Type of the items.</typeparam>
        /// <param name="input">Items to filter.</param>
        public delegate IEnumerable<T> Filter<T>(IEnumerable<T> input);
        #endregion
        #region Functions

        /// <summary>
        /// Displays the specified numbers of items at a time.
        /// Waits for Enter to be pressed after each lot are displayed.
        /// </summary>
        /// <typeparam name="T">Type of items in the array 
        /// to be displayed.</typeparam>
        /// <param name="a">The items.</param>
        /// <param name="display">Delegate to call to display each item in the array.</param>
        /// <param name="pageSize">Number of items to display at a time. Default = 100.</param>
        public static void PrintInBlocks<T>(
            this T[] a,
            Action<T> display,
            int pageSize = 100) where T : class
        {
            // The count is printed even for an empty array, which then returns before any prompt.
            Console.WriteLine("Got {0} results.", a.Length);
            if (a.Length == 0)
            {
                return;
            }

            // Results of pageSize or fewer are printed at once without a prompt.
            bool showAsPages = a.Length > pageSize;
            bool dismiss = false;
            using (IEnumerator<T> parent 
                    = a.AsEnumerable().GetEnumerator())
            {
                // x is the 1-based number of the next item to show; with 250 items and a page size
                // of 100 the prompts read 1 to 100, 101 to 200, then 201 to 250.
                for (int x = 1; true; )
                {
                    if (showAsPages)
                    {
                        // Show start and end page number and get input from user
                        while (true)
                        {
                            int nFirst = x;
                            // The last page is capped at the array length rather than running past
                            // it.
                            int nLast = Math.Min(a.Length, nFirst + pageSize - 1);
                            Console.Write(
                                "Press return to print results {0} to {1} or enter \"q\" to abort: ",
                                nFirst,
                                nLast);
                            // The loop repeats the prompt until input is empty or "q"; end of
                            // input aborts like "q".
                            if (ReadPageResponse(ref dismiss))
                            {
                                break;
                            }

                            Console.WriteLine("Invalid input...\n");
                        }

                        if (dismiss)
                        {
                            break;
                        }
                    }

                    Console.WriteLine();

                    // get items for this page and call the delegate on them
                    foreach (var node in
                            parent
                                .TakeNext(pageSize)
                                .WhereNotNull())
                    {
                        display(node);
                        x++;
                        // x is incremented before the test, so dismiss becomes true just after the
                        // final item has been displayed.
                        if (x > a.Length) // check after increment!!!
                        {
                            dismiss = true;
                        }
                    }

                    if (dismiss)
                    {
                        break;
                    }

                    // With x already past the items shown, 250 items after the first page of 100
                    // leave 250 - 101 + 1 = 150.
                    int remainingResults = a.Length - x + 1;
                    Console.WriteLine(remainingResults + " results remain");
                } // for
            } // using
        }

        /// <summary>
        /// Reads the user's response to the paging prompt.
        /// If 'q' is entered, sets dismiss to true.
        /// </summary>
        /// <param name="dismiss">Set to true if 'q' was entered.</param>
        /// <returns>True if input is valid (empty string or 'q').</returns>
        private static bool ReadPageResponse(ref bool dismiss)
        {
            string sInput = Console.ReadLine();
            if (sInput == null)
            {
                dismiss = true;
                return true;
            }

            // Only an exactly empty line means continue; a line of spaces is trimmed below and
            // then rejected.
            if (sInput.Length == 0)
            {
                return true;
            }

            string sTmp = sInput.Trim();
            // Only a lower-case "q" aborts; "Q" is invalid input.
            if (sTmp.Length == 1 && sTmp[0] == 'q')
            {
                dismiss = true;
                return true;
            }

            return false;
        }
        #endregion
        #region Constants

        /// <summary>
        /// Items to display per page.
        /// </summary>
        public const int pageSize = 100;
        #endregion
    }
}
