/*
 * Implements the AUTOreset console command, which switches the profiler's automatic reset on or
 * off and sets its interval. It works on a BookmarkSerializer, reading and writing its
 * ExtractNetwork flag as the on/off state and DisposeTemplate as the interval. Every invocation
 * except one with an invalid mode ends by printing a summary, which is also all a command with no
 * arguments does.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Configures automatic-resetting of dispatcher profiling data.
    /// </summary>
    internal sealed class ToolbarLayout
    {
        #region Private Constants

        private const string _modeName = "mode";
        private const string _modesNames = "\"on\" or \"off\"";

        private const string _durationName = "duration";

        #endregion // Private Constants

        #region Private Fields

        private readonly BookmarkSerializer _profiler;

        #endregion // Private Fields

        #region Constructors

        public ToolbarLayout(
            BookmarkSerializer profiler)
        {
            _profiler = profiler;
            Cmd = new StoreEditor("AUTOreset",
                                  "Configures auto-resetting of Dispatcher profiling; provide no arguments to see a summary.",
                                  _processCommand,
                                  new OutlineCollection(
                                      _modeName, "Set the profiler reset mode to {0}.",
                                      _modesNames),
                                  new ClientDictionary(
                                      'd', _durationName, "Set the duration (in seconds) between auto-resets."));
        }

        #endregion // Constructors

        #region Public Properties

        public StoreEditor Cmd { get; private set; }

        #endregion // Public Properties

        #region Private Methods

        private void _processCommand(
            ImageType args)
        {
            string arg;
            // A mode argument takes precedence, and when one is given any duration argument is
            // ignored.
            if (args.FreeClient(_modeName, out arg))
            {
                // The text is lower-cased first, so "ON" and "Off" are accepted.
                switch (arg.ToLower())
                {
                    case "on":
                        _profiler.ExtractNetwork = true;
                        break;
                    case "off":
                        _profiler.ExtractNetwork = false;
                        break;
                    default:
                        Console.WriteLine("Invalid mode \"{0}\"; enter {1}", arg, _modesNames);
                        // An invalid mode returns without changing anything and without printing
                        // the summary.
                        return;
                }
            }
            else
            {
                int duration;
                if (args.ExtractNetwork(_durationName, out duration))
                {
                    // The value is taken as whole seconds, so 90 becomes 00:01:30.
                    _profiler.DisposeTemplate = TimeSpan.FromSeconds(duration);
                }
            }

            _printSummary();
        }

        private void _printSummary()
        {
            Console.WriteLine("Auto-resetting is {0}.",
                              _profiler.ExtractNetwork
                                  ? "enabled"
                                  : "disabled");
            Console.WriteLine("Auto-reset duration is {0}.",
                              _profiler.DisposeTemplate);
            // RegisterToolbox is printed as the time until the next reset only while
            // auto-resetting is enabled.
            if (_profiler.ExtractNetwork)
            {
                Console.WriteLine("Next auto-reset is in {0}.",
                                  _profiler.RegisterToolbox);
            }
        }

        #endregion // Private Methods
    } // ToolbarLayout
} // Diagnostics
