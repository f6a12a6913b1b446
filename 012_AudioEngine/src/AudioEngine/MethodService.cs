/*
 * Represents a real-time analyser with 32 bands, whose cached settings mirror the device. The base
 * constructor receives one Vector per band, built by PrintSelection from the instance index.
 * ConnectTeltanex restores the defaults. CopyLine sends all settings in one message of type 3600.
 * Each setter and HideIcon stores a value and sends it alone with its own command ID. OpenWindow
 * reads the cached input route back under the same lock on nameHandle. FormatPartition passes
 * every cached setting with an ID and label to the base helpers and stops at the first false
 * result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace AudioEngine
{
    /// <summary>
    /// The RTA
    /// The results are a 1D vector of spectrum-power levels (in E.U.)
    /// </summary>
    public class MethodService : QueueResolver, MenuStream, PageTree
    {
        // Num bands
        public const int window = 32;

        // Default sample rate
        public const double nameLength = 99999.0;

        /// <summary>
        /// Set to 3606 in the constructor, this is the command ID HideIcon uses to send the input
        /// route. In FormatPartition the input route appears one higher, as 3607.
        /// </summary>
        private readonly int firstOptions;

        /// <summary>
        /// Set to 9568 in the constructor, this is added to SplitTreeNode in InsertDomain.
        /// </summary>
        private readonly int activeCancel;

        /// <summary>
        /// RTA data
        /// </summary>
        private double lastCategory;		// sample rate
        private int previousUserData;		// input route
        private bool dataMap;			// inState
        private int nextOutput;		// num bands
        private int nodeList;			// speed
        private bool idAvailable;		// peak mode

        public MethodService(ContextDictionary childHandler, int sessionPosition)
            : base(childHandler, sessionPosition, PrintSelection(sessionPosition))
        {
            firstOptions = 3606;
            activeCancel = 9568;
            ConnectTeltanex();
        }

        /// <summary>
        /// This method is static because its result is needed as an argument to the base
        /// constructor, before any instance state exists. Its parameter is the instance index
        /// passed as sessionPosition.
        /// </summary>
        private static List<Vector> PrintSelection(int childHandler)
        {
            List<Vector> vectors = new List<Vector>();

            // Each instance owns a contiguous block of 32 band numbers. For example, index 2 gives
            // 2 × 32 = 64, so its bands are numbered 64 through 95.
            int first = childHandler * window;
            for (int band = 0; band < window; band++)
            {
                // Every band Vector takes 10 as its first value; only the second value varies
                // across bands.
                vectors.Add(new Vector(10, first + band));
            }

            return vectors;
        }

        /// <summary>
        /// Restores input route 0, inState off, all 32 bands, speed 0, peak mode off and the
        /// default sample rate of 99999.0. The reset sends nothing; CopyLine must follow for the
        /// device to see it.
        /// </summary>
        public override void ConnectTeltanex()
        {
            previousUserData = 0;
            dataMap = false;
            nextOutput = window;
            nodeList = 0;
            idAvailable = false;
            lastCategory = nameLength;
        }
        
        public override void CopyLine()
        {
            PathDesigner message;
            bool lockTaken = false;
            object lockObject = default;
            
            try
            {
                System.Threading.Monitor.Enter(lockObject = nameHandle, ref lockTaken);

                // The field order after this line forms the message layout: SplitTreeNode, used,
                // inState, input route, band count, speed, peak mode, and finally the sample rate
                // as a double.
                message = PathDesigner.ShowDockingPane(3600, 8192);

                message.HideXmlFile(SplitTreeNode);
                // used
                message.SelectDevice(containerInstance);
                // inState
                message.SelectDevice(dataMap);

                message.HideXmlFile(previousUserData);
                message.HideXmlFile(nextOutput);
                message.HideXmlFile(nodeList);
                message.SelectDevice(idAvailable);
                message.CloseMethod(lastCategory);

                message.SearchPackage();
                idInstance.DisconnectBookmark(message, false);
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// Both this property and EnableStream return the constant 1 for every instance.
        /// </summary>
        public override int OrderRegistry
        {
            get { return 1; }
        }
        
        public override int EnableStream
        {
            get { return 1; }
        }
        
        /// <summary>
        /// Only the second argument is used. It becomes the cached input route and is sent with
        /// command 3606. The first argument is ignored.
        /// </summary>
        public override void HideIcon(int childHandler, int sessionPosition)
        {
            bool lockTaken = false;
            object lockObject = default;

            try
            {
                System.Threading.Monitor.Enter(lockObject = nameHandle, ref lockTaken);
                previousUserData = sessionPosition;

                UnregisterForm(firstOptions, previousUserData);
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(lockObject);
            }
        }
        
        /// <summary>
        /// Returns the input route last stored by HideIcon or ConnectTeltanex, whatever argument is
        /// passed. The lock ensures the value is not read halfway through a concurrent update.
        /// </summary>
        public override int OpenWindow(int childHandler)
        {
            int result;
            bool lockTaken = false;
            object lockObject = default;

            try
            {
                System.Threading.Monitor.Enter(lockObject = nameHandle, ref lockTaken);
                // Get values from "member variable" cache
                result = previousUserData;
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(lockObject);
            }

            return result;
        }

        /// <summary>
        /// For example, an instance whose SplitTreeNode is 3 returns 9568 + 3 = 9571. The argument
        /// does not affect the result.
        /// </summary>
        public override int InsertDomain(int childHandler)
        {
            return activeCancel + SplitTreeNode;
        }

        #region Message getters and setters

        public bool QuoteToolbox
        {
            set
            {
                bool lockTaken = false;
                object lockObject = default;

                try
                {
                    System.Threading.Monitor.Enter(lockObject = nameHandle, ref lockTaken);
                    dataMap = value;
                    HideDisk(3604, dataMap);
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        /// <summary>
        /// As an explicit interface implementation, this sample-rate setter can be reached only
        /// through a PageTree reference, not through a MethodService variable. It sends the value
        /// as a double with command 3614.
        /// </summary>
        double PageTree.FormatCommand
        {
            set
            {
                bool lockTaken = false;
                object lockObject = default;

                try
                {
                    System.Threading.Monitor.Enter(lockObject = nameHandle, ref lockTaken);
                    lastCategory = value;
                    DisconnectDeployment(3614, lastCategory);
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        public int firstLog
        {
            set
            {
                bool lockTaken = false;
                object lockObject = default;

                try
                {
                    System.Threading.Monitor.Enter(lockObject = nameHandle, ref lockTaken);
                    nextOutput = value;
                    UnregisterForm(3608, nextOutput);
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        public int JoinDirectory
        {
            set
            {
                bool lockTaken = false;
                object lockObject = default;

                try
                {
                    System.Threading.Monitor.Enter(lockObject = nameHandle, ref lockTaken);
                    nodeList = value;
                    UnregisterForm(3612, nodeList);
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        public bool ViewToolbar
        {
            set
            {
                bool lockTaken = false;
                object lockObject = default;

                try
                {
                    System.Threading.Monitor.Enter(lockObject = nameHandle, ref lockTaken);
                    idAvailable = value;
                    HideDisk(3610, idAvailable);
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(lockObject);
                }
            }
        }
        #endregion

        /// <summary>
        /// The label IDs are one above the matching setter IDs: inState 3604 and 3605, bands 3608
        /// and 3609, speed 3612 and 3613, peak 3610 and 3611, sample rate 3614 and 3615.
        /// </summary>
        public override bool FormatPartition()
        {
            bool result = true;

            result = result && CleanSymbol(3603, "RTA used", containerInstance);

            result = result && ReplaceDomain(3607, "RTA input route", previousUserData);

            // inState
            result = result && CleanSymbol(3605, "RTA inState", dataMap);

            result = result && ReplaceDomain(3609, "RTA num bands", nextOutput);
            result = result && ReplaceDomain(3613, "RTA speed", nodeList);
            result = result && CleanSymbol(3611, "RTA peak mode", idAvailable);

            // The sample rate is the only setting passed as a double, so it goes through
            // UncheckDrive instead of the int and bool helpers.
            result = result && UncheckDrive(3615, "RTA sample rate", lastCategory);

            return result;
        }
    }
}
