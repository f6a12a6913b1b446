using System;
using System.Linq;
using Parameter;
using PRIRORA.Assigner;
using PRIRORA.PriroraAdministration;
using PRIRORA.PriroraCommunication;

namespace AudioEngine
{
    /// <summary>
    /// Controls the FFT Analyzer on a device: input route, placement in the analysis chain,
    /// downsampling offset and update rate.
    /// </summary>
    public sealed class QueueSite : EmulatorSettings, ToolboxDesigner
    {
        /// <summary>
        /// Passed to the single QueueSet this analyser manages.
        /// </summary>
        public const Int32 variable = 320;

        /// <summary>
        /// Prirora parameter for the input route of the FFT Analyzer.
        /// </summary>
        private readonly Int32 cancelList;

        /// <summary>
        /// Prirora parameter for the frames meter control
        /// </summary>
        private readonly Int32 syncObjectDisposed;

        /// <summary>
        /// Input route of the FFT Analyzer
        /// </summary>
        private int propStoreSet;

        /// <summary>
        /// Flag where true means the FFT Analysis is placed in the Xml input chain, and
        /// false means it is one of two final outputs.
        /// </summary>
        private bool cancelCount;

        /// <summary>
        /// Downsampling offset, sent to the device as a float.
        /// </summary>
        private float namesCollection;

        /// <summary>
        /// FFT Analysis update rate
        /// </summary>
        private int activeFilter;

        /// <summary>
        /// Create an FFT Analyzer control for one device module.
        /// </summary>
        /// <param name="reader">PriroraAdministration object for this object.</param>
        /// <param name="devNum">Number of the Prirora device this FFT Analyzer resides on.</param>
        public QueueSite(XmlFileFactory reader, Int32 devNum)
            :   base(reader, devNum, new QueueSet(11, devNum, QueueSite.variable))
        {
            // The parameter ids are fixed; only the device number differs between instances.
            cancelList = 3706;
            syncObjectDisposed = 9600;
            // Sets local state only; IncreaseSelection has to be called to push it to the device.
            QuoteServer();
        }

        /// <summary>
        /// Set the FFT Analyzer to its initial state: input route 0, not inserted
        /// in the analysis chain, offset 1.0, and processed every frame.
        /// </summary>
        public override void QuoteServer()
        {
            propStoreSet = 0;
            cancelCount = false;
            namesCollection = 1.0f;
            activeFilter = 0;
        }

        /// <summary>
        /// Update the initial state of the FFT Analyzer to the DSP, including
        /// the existing device/subdevice configuration.
        /// </summary>
        public override void IncreaseSelection()
        {
            lock (uriCache)
            {
                // Message order is device, port, use flag, input route, offset, then update rate.
                // The device reads the fields in this order.
                PageProvider mock = PageProvider.ReplaceDeployment(3700, 8192);
                mock.ExtractPackage(ExtractTeltanex);
                mock.DeployAspect(pathCache);
                mock.DeployAspect(cancelCount);
                mock.ExtractPackage(propStoreSet);
                mock.SearchMenu(namesCollection);
                mock.ExtractPackage(activeFilter);
                mock.CloseEmulator();
                sessionCache.QuoteDeployment(mock, false);
            }
        }

        /// <summary>
        /// Indicates one subdevice (usually 0) on a device
        /// </summary>
        public override Int32 EditAssembly
        {
            get
            {
                // Always a single subdevice, so the index arguments below are ignored.
                return 1;
            }
        }

        /// <summary>
        /// Indicates on subdevice (usually 0) on a device.
        /// </summary>
        public override Int32 DisconnectDomain
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Set the input route of the FFT Analyzer
        /// </summary>
        public override void UpdateOutline(Int32 index, Int32 value)
        {
            lock (uriCache)
            {
                // The index argument is ignored; there is only one input route.
                propStoreSet = value;
                IncreaseBitmap(cancelList, propStoreSet);
            }
        }

        /// <summary>
        /// Return the current input route
        /// </summary>
        /// <returns>The input route of the FFT Analyzer</returns>
        public override Int32 FreeConfig(Int32 index)
        {
            Int32 retVal;
            lock (uriCache)
            {
                retVal = propStoreSet;
            }
            return retVal;
        }

        /// <summary>
        /// The Prirora parameter ID for the selected frame of the PriroraBackgrounds bitmap.
        /// </summary>
        /// <returns>An integer with the Prirora parameter for the PriroraBackground frame</returns>
        public override Int32 SavePartition(Int32 index)
        {
            // One frame parameter per device: the base id plus the device number.
            return syncObjectDisposed +
                    (ExtractTeltanex);
        }

        /// <summary>
        /// This flag places the FFT Analysis in either the general audio signal path for display
        /// (false) or in a path where it follows the FIR Eq, but before the sidechain analysis
        /// (true).
        /// </summary>
        public bool ListNetwork
        {
            set
            {
                lock (uriCache)
                {
                    cancelCount = value;
                    OrderTextFile(3704, cancelCount);
                }
            }
        }

        /// <summary>
        /// This value controls the downsampling of the core's analysis finestructure down
        /// to the smaller number of bins for graphical displays.
        /// </summary>
        public float DisconnectProcess
        {
            set
            {
                lock (uriCache)
                {
                    namesCollection = value;
                    CloseTeltanex(3708, namesCollection);
                }
            }
        }

        /// <summary>
        /// The FFT Analysis update rate.
        /// This is a setting from 0 (each frame) to 7 (every eighth frame).<P>
        /// Faster update rates use more DSP resources (proessor cycles and memory).
        /// </summary>
        public Int32 SelectTeltanex
        {
            set
            {
                lock (uriCache)
                {
                    activeFilter = value;
                    IncreaseBitmap(3710, activeFilter);
                }
            }
        }

        /// <summary>
        /// Check to see that the FFT Analysis stats are reported correctly from Web service..
        /// </summary>
        /// <returns>True for successful check, false for any discrepancy.</returns>
        public override bool InsertDeployment()
        {
            bool retVal = OpenPackage(3703, "FFT Analyser used", pathCache);
            retVal = retVal && CopyPath(3707, "FFT Analyser input route", propStoreSet);
            retVal = retVal && OpenPackage(3705, "FFT Analyser inState", cancelCount);
            // The offset is compared as a float, matching the float that was sent.
            retVal = retVal && GenerateMethod(3709, "FFT Offset", namesCollection);
            return retVal && CopyPath(3711, "FFT Speed", activeFilter);
        }
    }
}
