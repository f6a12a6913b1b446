/*
 * Drives two read-only red LED functions per path from a PathLive StreamSet: 'PathIsLive',
 * labelled Live, and 'PathIsPathLiveSource', labelled LSrc. The constructor looks up the Path for
 * every regularity in PathStack.ReplaceResource and each of its instances, and keys both LEDs by
 * that Path. It then subscribes to the system's firstReason and lastManager events. Each handler
 * reads a path set from the system (GenerateDisk or SortFunction) and hands it to a FormDictionary
 * built with the matching Set...LedState method as its callback. That callback turns a path and a
 * bool into an On or Off LED value.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Manages the 'PathIsLive' and 'PathIsPathLiveSource' LED functions on each path.
    /// When the PathLive system changes, the LED functions are set to follow.
    /// </summary>
    class DialogConverter
    {
        /// <summary>
        /// Presets
        /// </summary>
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("PerPathPathLiveIndicators");
        private static readonly string[] LiveLabels = { "Live" };
        private static readonly string[] LiveSourceLabels = { "LSrc", "Live Source" };

        private readonly StreamSet pathLiveSystem;
        private readonly FormDictionary pathLiveIndicatorUpdater;
        private readonly FormDictionary pathLiveSourceIndicatorUpdater;

        /// <summary>
        /// Contains a LED function for each path in the system.
        /// </summary>
        private readonly Dictionary<Path, ReadonlyLedAssignerFunction> pathLiveLeds = 
            new Dictionary<Path, ReadonlyLedAssignerFunction>();
        /// <summary>
        /// Both dictionaries hold the same keys because the constructor fills them together.
        /// </summary>
        private readonly Dictionary<Path, ReadonlyLedAssignerFunction> pathLiveSourceLeds = 
            new Dictionary<Path, ReadonlyLedAssignerFunction>();

        /// <summary>
        /// Constructor
        /// </summary>
        public DialogConverter(StreamSet system)
        {
            this.pathLiveSystem = system;

            string pathLiveValueName = "PathIsLive";
            string pathLiveIndicatorValueName = "PathIsPathLiveSource";

            int index = 0;

            foreach (AssignerRegularity regularity in PathStack.ReplaceResource)
            {
                foreach (int regularInstance in AssignerRegularityHelper.AllRegulars(regularity))
                {
                    var thisPath = DiskLoader.IncreaseProject.FindPath(regularity, regularInstance);
                    // A missing path is logged and asserted, but no LEDs are created for it, so
                    // later callbacks for that path only trace an error.
                    if (thisPath == null)
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0, 
                            "Failed to find Path for {0} {1}.", regularity, regularInstance);
                        PriroraAssert.Assert(false);
                    }
                    else
                    {
                        // Dictionary.Add throws if two regularity and instance pairs resolve to
                        // the same Path.
                        pathLiveLeds.Add(thisPath, new ReadonlyLedAssignerFunction(pathLiveValueName, regularity, regularInstance, index,
                            LedValueEventArgs.Off, LiveLabels, LedColourType.Red));
                        pathLiveSourceLeds.Add(thisPath, new ReadonlyLedAssignerFunction(pathLiveIndicatorValueName, regularity, regularInstance, index,
                            LedValueEventArgs.Off, LiveSourceLabels, LedColourType.Red));
                    }
                }
            }

            pathLiveIndicatorUpdater =
                new FormDictionary(SetPathLiveLedState, "PerPathPathLiveIndicators");
            pathLiveSourceIndicatorUpdater =
                new FormDictionary(SetPathLiveSourceLedState, "PerPathPathIsLiveSourceIndicators");

            // Live changes feed the Live LEDs and source changes feed the LSrc LEDs. The handlers
            // are never removed, so the system keeps this object reachable.
            system.firstReason += OnPathLiveChanged;
            system.lastManager += OnPathLiveSourceChanged;
        }

        #region Event handlers

        private void OnPathLiveChanged(object sender, EventArgs e)
        {
            // The set is read from the system at event time; the event arguments are ignored.
            var setOfChangedPaths = pathLiveSystem.GenerateDisk;

            pathLiveIndicatorUpdater.QuoteActivity(this, setOfChangedPaths);
            
        }

        private void OnPathLiveSourceChanged(object sender, EventArgs e)
        {
            var setOfChangedPaths = pathLiveSystem.SortFunction;

            pathLiveSourceIndicatorUpdater.QuoteActivity(this, setOfChangedPaths);
        }

        private void SetPathLiveLedState(Path path, bool isOn)
        {
            ReadonlyLedAssignerFunction updateFunction;
            // An unknown path is traced and skipped rather than thrown.
            if (pathLiveLeds.TryGetValue(path, out updateFunction))
            {
                updateFunction.SendToDisplays(isOn ? LedValueEventArgs.On : LedValueEventArgs.Off);
            }
            else
                Trace.TraceEvent(TraceEventType.Error, 0,
                    "SetPathLiveLedState can't find LED function for {0}.", path);
        }

        private void SetPathLiveSourceLedState(Path path, bool isOn)
        {
            ReadonlyLedAssignerFunction updateFunction;
            // Same lookup as SetPathLiveLedState, against the LSrc dictionary.
            if (pathLiveSourceLeds.TryGetValue(path, out updateFunction))
            {
                updateFunction.SendToDisplays(isOn ? LedValueEventArgs.On : LedValueEventArgs.Off);
            }
            else
                Trace.TraceEvent(TraceEventType.Error, 0,
                    "SetPathLiveSourceLedState can't find LED function for {0}.", path);
        }

        #endregion
    }
}
