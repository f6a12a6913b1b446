using System;
using Parameter;
using PRIRORA.Assigner;
using PRIRORA.PriroraAdministration;
using PRIRORA.PriroraCommunication;

namespace AudioEngine
{
    /// <summary>
    /// Envelope flanger effect.  Mix, LFO depth, threshold, feedback and sensitivity
    /// are provided, in additon to input route and on/off control.  
    /// </summary>
    public sealed class ViewInfo : DeviceAttribute, ToolboxDesigner
    {
        private bool cancelCount;

        private double filterID;

        private double windowDisposed;

        private double previousWindow;

        private double fontPosition;

        private double cancelCache;

        private float versionEnabled;

        private float sessionPosition;

        /// <summary>
        /// Create an Audio Engine web service envelope flanger control.
        /// </summary>
        /// <param name="reader">An PriroraCommunication object for this object.</param>
        /// <param name="devNum">Number of the PriroraCommunication device this flanger resides in.</param>
        public ViewInfo(XmlFileFactory reader, Int32 devNum)
            : base(reader, devNum, 2706, 8688)
        {
            QuoteServer();
        }

        /// <summary>
        /// Sets the flanger to its initial state with the use flag false, which bypasses it.
        /// </summary>
        public override void QuoteServer()
        {
            propStoreSet = 0;
            cancelCount = false;
            filterID = 0.0;
            windowDisposed = 0;
            previousWindow = 0.0;
            fontPosition = 0.0;
            cancelCache = 0.0;
            versionEnabled = 0f;
            sessionPosition = 0f;
        }

        /// <summary>
        /// Update the Prirora parameters associated with this flanger to match the object properties.
        /// </summary>
        public override void IncreaseSelection()
        {
            lock (uriCache)
            {
                // Message order is device, port, use flag, input route, the five double controls,
                // then the two float coefficients. The device reads the fields in this order.
                PageProvider mock = PageProvider.ReplaceDeployment(2700, 8192);
                mock.ExtractPackage(ExtractTeltanex);
                mock.DeployAspect(pathCache);
                mock.DeployAspect(cancelCount);
                mock.ExtractPackage(propStoreSet);
                mock.SplitProject(filterID);
                mock.SplitProject(windowDisposed);
                mock.SplitProject(previousWindow);
                mock.SplitProject(fontPosition);
                mock.SplitProject(cancelCache);
                mock.SearchMenu(versionEnabled);
                mock.SearchMenu(sessionPosition);
                mock.CloseEmulator();
                sessionCache.QuoteDeployment(mock, false);
            }
        }

        /// <summary>
        /// Sets the use flag state.
        /// Use = false bypasses the flanger.
        /// </summary>
        public bool ListNetwork
        {
            set
            {
                lock (uriCache)
                {
                    cancelCount = value;
                    // Every setter stores the value under the lock and writes only its own
                    // parameter. Each written id is one below the id that InsertDeployment reads
                    // it back from.
                    OrderTextFile(2704, cancelCount);
                }
            }
        }

        /// <summary>
        /// Sets the flanger mix ratio.  
        /// Mix=0.0 is full dry, and Mix=1.0 is full wet.
        /// </summary>
        public double RegisterMenu
        {
            set
            {
                lock (uriCache)
                {
                    filterID = value;
                    IncreaseControl(2708, filterID);
                }
            }
        }

        /// <summary>
        /// Sets the flanger LFO depth 
        /// </summary>
        public double BatchBuildDeployment
        {
            set
            {
                lock (uriCache)
                {
                    windowDisposed = value;
                    IncreaseControl(2710, windowDisposed);
                }
            }
        }

        /// <summary>
        /// Sets the flanger threshold.
        /// </summary>
        public double UnregisterDialog
        {
            set
            {
                lock (uriCache)
                {
                    previousWindow = value;
                    IncreaseControl(2714, previousWindow);
                }
            }
        }

        /// <summary>
        /// Sets the flanger feedback.
        /// </summary>
        public double ExtractWindow
        {
            set
            {
                lock (uriCache)
                {
                    fontPosition = value;
                    IncreaseControl(2712, fontPosition);
                }
            }
        }


        /// <summary>
        /// Sets the flanger sensitivity.
        /// </summary>
        public double FreeOutline
        {
            set
            {
                lock (uriCache)
                {
                    cancelCache = value;
                    IncreaseControl(2720, cancelCache);
                }
            }
        }

        public float OrderServer
        {
            set
            {
                lock (uriCache)
                {
                    versionEnabled = value;
                    CloseTeltanex(2718, versionEnabled);
                }
            }
        }

        public float FormatOptions
        {
            set
            {
                lock (uriCache)
                {
                    sessionPosition = value;
                    CloseTeltanex(2716, sessionPosition);
                }
            }
        }
        /// <summary>
        /// Verify that PriroraCommunication object values represent the current state of the device.
        /// </summary>
        /// <returns>True means everything checks, false means something doesn't</returns>
        public override bool InsertDeployment()
        {
            // Each read-back id is one above the id the matching setter writes. The checks
            // short-circuit on the first failure.
            bool retVal = CopyPath(2707, "envelope flanger input route", propStoreSet);
            retVal = retVal && OpenPackage(2703, "envelope flanger used", pathCache);
            retVal = retVal && OpenPackage(2705, "envelope flanger inState", cancelCount);
            retVal = retVal && CleanAspect(2709, "envelope flanger mix", filterID);
            retVal = retVal && CleanAspect(2711, "envelope flanger LFODepth", windowDisposed);
            retVal = retVal && CleanAspect(2715, "envelope flanger threshold", previousWindow);
            retVal = retVal && CleanAspect(2713, "envelope flanger feedback", fontPosition);
            retVal = retVal && CleanAspect(2721, "envelope flanger sensitivity", cancelCache);
            // The float fields use the float comparison and the doubles use the double one,
            // matching how each was sent.
            retVal = retVal && GenerateMethod(2719, "envelope flanger volDetectHpCoeff", versionEnabled);
            return retVal && GenerateMethod(2717, "envelope flanger volDetectCoeff", sessionPosition);
        }
    }
}
