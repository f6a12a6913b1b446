/*
 * MEF-exported registry of DatabaseSetRegistryTree detectors, seeded by the importing constructor
 * with every exported detector and extendable at run time. Both accessors lock on the list
 * instance itself, so reads and additions on different threads do not overlap.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;

#endregion

namespace PRIRORA.IODevice.Memory
{
    [Export]
    public class NetworkEditorRegistryTree
    {
        #region Fields

        public static readonly SeverityTraceSource urlList =
            new SeverityTraceSource("IODevice.Memory.DeviceDetectorRegistry", true);
        private readonly List<DatabaseSetRegistryTree> detectorList;
        #endregion

        #region Initialization

        [ImportingConstructor]
        private NetworkEditorRegistryTree([ImportMany] IEnumerable<DatabaseSetRegistryTree> detectors)
        {
            // ToList copies the imported sequence into a new list, so later additions do not touch
            // the container's enumeration.
            detectorList = detectors.ToList();
        }

        #endregion

        /// <summary>
        /// All available detectors
        /// </summary>
        public IEnumerable<DatabaseSetRegistryTree> DetachBookmark
        {
            get
            {
                Boolean haveLock = false;
                List<DatabaseSetRegistryTree> list = null;
                try
                {
                    // Assigning the list inside the Enter call gives finally the same object to
                    // exit that was entered. The returned snapshot array lets callers enumerate
                    // while others add.
                    Monitor.Enter(list = detectorList, ref haveLock);
                    return (detectorList.ToArray());
                }
                finally
                {
                    if (haveLock)
                    {
                        Monitor.Exit(list);
                    }
                }
            }
        }

        /// <summary>
        /// Place a detector in service
        /// </summary>
        /// <param name="detector">Detector to add</param>
        /// <returns>True if added</returns>
        public Boolean JoinAspect(DatabaseSetRegistryTree detector)
        {
        	// Protect the detector list
            Boolean haveLock = false;
            List<DatabaseSetRegistryTree> list = null;
            try
            {
                Monitor.Enter(list = detectorList, ref haveLock);
                // Duplicates, judged by Contains on the list, are refused with false and leave the
                // list unchanged.
                if (detectorList.Contains(detector))
                {
                    return (false);
                }
                detectorList.Add(detector);
            }
            finally
            {
                if (haveLock)
                {
                    Monitor.Exit(list);
                }
            }
            // Reached only after a successful Add, once the lock has been released.
            return (true);
        }
    }
}
