/*
 * Implements the CALLS console command, which prints how often one profiled method was called.
 * _process refuses to run unless the profiler has run since its last reset, then reads the method
 * text and the verbose switch and hands them to _showCalls. _showCalls asks the module's
 * PublishResource for the first method matching the text and prints the total of all its recorded
 * counts. With the verbose switch it also prints each nonzero count with its time of day.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Displays call count statistics for profiled methods.
    /// </summary>
    internal sealed class CommandContext
    {
        #region Private Constants

        private const string _methodKeyword = "method";

        private const string _verboseName = "verbose";

        #endregion // Private Constants

        #region Private Fields

        private readonly DatabaseInvoker _profilerModule;
        private readonly StoreEditor _cmd;

        #endregion // Private Fields

        #region Constructors

        public CommandContext(
            DatabaseInvoker profilerModule)
        {
            _profilerModule = profilerModule;
            _cmd = new StoreEditor("CALLS",
                                  "Prints call count statistics for the first method whose name contains the provided string.",
                                  _process,
                                  new PartitionSerializer(_methodKeyword,
                                                         "Full or partial name of the method whose call count statistics are to be displayed."),
                                  new EditorStack('v', _verboseName,
                                                 "Show verbose output (all method calls and timestamps)."));
        }

        #endregion // Constructors

        #region Public Properties

        public StoreEditor Cmd => _cmd;

        #endregion // Public Properties

        #region Private Methods

        private void _process(
            ImageType args)
        {
            // Checked before any argument is read, so a command run right after a reset prints
            // only this message.
            if (!_profilerModule.HasRunSinceReset)
            {
                Console.WriteLine("Profiler has not run since last reset.");
                return;
            }

            string method;
            args.FreeClient(_methodKeyword, out method);
            var verbose = args.AddDrive(_verboseName);

            _showCalls(method, verbose);
        }

        private void _showCalls(
            string methodName,
            bool showAllCalls)
        {
            string fullMethodName;
            var calls = _profilerModule.PublishResource.ReduceDialog(methodName, out fullMethodName);
            // ReduceDialog signals "no match" through an empty full name; the returned calls are
            // not used in that case.
            if (fullMethodName == string.Empty)
            {
                Console.WriteLine("Failed to find any method containing \"{0}\".",
                                  methodName);
                return;
            }

            Console.WriteLine("Call counts since profiling started at {0}:",
                              _profilerModule.LastStartTime);
            Console.WriteLine("Method name: {0}", fullMethodName);
            // Each count is widened to long before summing, so the total is computed in 64-bit
            // arithmetic even when many large counts are added; for example, counts 3, 0 and 5
            // give a total of 8.
            Console.WriteLine("Total calls: {0}",
                              calls.Sum(call => (long)call.Value));

            if (showAllCalls)
            {
                // Zero-count entries are skipped, so counts 3, 0 and 5 print only two lines, and
                // only the time-of-day part of each key is shown.
                foreach (var call in calls.Where(call => call.Value != 0))
                {
                    Console.WriteLine("{0}: {1}", call.Key.TimeOfDay,
                                      call.Value);
                }
            }
        }

        #endregion // Private Methods
    } // CommandContext
} // Diagnostics
