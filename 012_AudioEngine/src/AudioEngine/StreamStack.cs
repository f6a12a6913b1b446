/*
 * Caches the state of a biquad EQ, which has an input route, an inState flag, four coefficient
 * sets of A–D values and one combined E value, and sends it to the device. CopyLine sends
 * everything as message type 600. LoadAspect changes one coefficient set in the cache only. The
 * ToggleNetwork setter stores E and then pushes all coefficients together with E as message 606.
 * ClosePage asks the device for its coefficients with message 607 and compares the reply, value by
 * value, with the cache. Updates run under the Monitor lock on nameHandle.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace AudioEngine
{
    /// <summary>
    /// This class handles the parameter definitions and messages needed to support the biquad EQ
    /// </summary>
    public sealed class StreamStack : NetworkManager, ActionEventArgs, MenuStream
    {
        private bool dataMap;			// inState
        private double lineCollection;	// combined E
        /// <summary>
        /// Each SelectionCollection in this list holds one biquad's A, B, C and D. Their position
        /// in the list is the biquad's index, and it fixes their order in every message.
        /// </summary>
        private readonly List<SelectionCollection> urlSet = new List<SelectionCollection>();

        public StreamStack(ContextDictionary childHandler, int sessionPosition)
            : base(childHandler, sessionPosition, 602, 4352)
        {
            // The list is filled before ConnectTeltanex runs, because the reset iterates over it.
            // With the list empty, no coefficient set would be reset, and no coefficients would be
            // sent.
            for (int index = 0; index < RegisterFile; index++)
            {
                urlSet.Add(new SelectionCollection());
            }

            ConnectTeltanex();
        }

        /// <summary>
        /// The biquad count is fixed at 4, so each message carries 4 × 4 = 16 coefficient doubles,
        /// plus E.
        /// </summary>
        public int RegisterFile
        {
            get { return 4; }
        }

        /// <summary>
        /// The reset clears each coefficient set through RebuildStore and sets E to 1. Nothing is
        /// sent until CopyLine.
        /// </summary>
        public override void ConnectTeltanex()
        {
            previousUserData = 0;
            dataMap = false;
            foreach (SelectionCollection coefficients in urlSet)
            {
                coefficients.RebuildStore();
            }
            lineCollection = 1;
        }

        public override void CopyLine()
        {
            PathDesigner message;
            bool lockTaken = false;
            object lockObject = default;

            try
            {
                System.Threading.Monitor.Enter(lockObject = nameHandle, ref lockTaken);

                message = PathDesigner.ShowDockingPane(600, 8192);

                message.HideXmlFile(SplitTreeNode);
                message.HideXmlFile(previousUserData);
                // inState
                message.SelectDevice(dataMap);

                // Coefficient sets go out in list order, each as A, B, C, D. ClosePage reads the
                // reply back in the same order.
                foreach (SelectionCollection coefficients in urlSet)
                {
                    message.CloseMethod(coefficients.A);
                    message.CloseMethod(coefficients.B);
                    message.CloseMethod(coefficients.C);
                    message.CloseMethod(coefficients.D);
                }
                // The combined E is written after all coefficient sets. In the full-state message
                // 600 it is the last field.
                message.CloseMethod(lineCollection);

                message.SearchPackage();
                idInstance.DisconnectBookmark(message, false);
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(lockObject);
            }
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
                    HideDisk(604, dataMap);
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        /// <summary>
        /// The first argument selects the biquad and must lie in 0 through 3; any other index makes
        /// the List indexer throw. The next four arguments become A, B, C and D. Nothing is sent
        /// here. The ToggleNetwork setter must run afterwards for the device to receive the
        /// coefficients.
        /// </summary>
        public void LoadAspect(int childHandler, double sessionPosition, double idInstance, double userDataAvailable, double containerInstance, double nameHandle)
        {
            bool lockTaken = false;
            object lockObject = default;

            try
            {
                System.Threading.Monitor.Enter(lockObject = this.nameHandle, ref lockTaken);
                // The lock target is written as this.nameHandle because the method's last
                // parameter, also named nameHandle, hides the field.
                urlSet[childHandler].A = sessionPosition;
                urlSet[childHandler].B = idInstance;
                urlSet[childHandler].C = userDataAvailable;
                urlSet[childHandler].D = containerInstance;
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(lockObject);
            }
        }

        /// <summary>
        /// Setting E is the step that pushes every coefficient set loaded by LoadAspect. The usual
        /// order is therefore to load all four biquads and then set E.
        /// </summary>
        public double ToggleNetwork
        {
            set
            {
                bool lockTaken = false;
                object lockObject = default;

                try
                {
                    System.Threading.Monitor.Enter(lockObject = nameHandle, ref lockTaken);
                    lineCollection = value;
                    GenerateTeltanex();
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
        /// Sends SplitTreeNode, all coefficient sets and E as message 606, without the input route
        /// or inState. It takes no lock itself; the ToggleNetwork setter calls it while holding the
        /// lock.
        /// </summary>
        private void GenerateTeltanex()
        {
            PathDesigner message = PathDesigner.ShowDockingPane(606, 8192);
            message.HideXmlFile(SplitTreeNode);
            foreach (SelectionCollection coefficients in urlSet)
            {
                message.CloseMethod(coefficients.A);
                message.CloseMethod(coefficients.B);
                message.CloseMethod(coefficients.C);
                message.CloseMethod(coefficients.D);
            }
            message.CloseMethod(lineCollection);
            message.SearchPackage();
            idInstance.DisconnectBookmark(message, false);
        }

        /// <summary>
        /// This method is a read-back check: it sends request 607 and compares the reply with the
        /// cache. It returns false if there is no reply, if the reply is for another instance, or
        /// if any A–D value differs.
        /// </summary>
        internal bool ClosePage()
        {
            PathDesigner message = PathDesigner.ShowDockingPane(607, 8192);
            message.HideXmlFile(SplitTreeNode);
            message.SearchPackage();

            // From this point every exit returns the response through TextFileScope.ClearTextFile,
            // so the pooled buffer is handed back on failure as well as on success.
            TextFileScope response = idInstance.ExtractToolbar(message, false);
            if (response == null)
                return false;

            int receivedNum = response.ChangeDrive();
            // The reply starts with an int that must equal this instance's SplitTreeNode before
            // any coefficient is read.
            if (receivedNum != SplitTreeNode)
            {
                Console.WriteLine("FAIL: check eq coeffs: Num=" + SplitTreeNode + ", recNum=" + receivedNum);
                TextFileScope.ClearTextFile(response);
                return false;
            }

            for (int index = 0; index < urlSet.Count; index++)
            {
                double receivedA = response.ChangeDomain();
                double receivedB = response.ChangeDomain();
                double receivedC = response.ChangeDomain();
                double receivedD = response.ChangeDomain();

                // Each comparison uses double.Equals, an exact bitwise-value test with no
                // tolerance. Any difference after a round trip therefore counts as a mismatch,
                // while two NaN values compare as equal.
                if (!receivedA.Equals(urlSet[index].A) || !receivedB.Equals(urlSet[index].B) ||
                    !receivedC.Equals(urlSet[index].C) || !receivedD.Equals(urlSet[index].D))
                {
                    Console.WriteLine("FAIL: check eq coeffs: Num=" + SplitTreeNode + " BiquadNum=" + index +
                        ", A=" + urlSet[index].A + ", recA=" + receivedA +
                        ", B=" + urlSet[index].B + ", recB=" + receivedB +
                        ", C=" + urlSet[index].C + ", recC=" + receivedC +
                        ", D=" + urlSet[index].D + ", recD=" + receivedD);
                    // The buffer is returned to the pool before returning.
                    TextFileScope.ClearTextFile(response);
                    return false;
                }
            }

            double receivedCombinedE = response.ChangeDomain();
            // A mismatch in E is only written to the console. The method still returns true.
            if (!receivedCombinedE.Equals(lineCollection))
            {
                Console.WriteLine("FAIL: check eq coeffs: Num=" + SplitTreeNode + ", combinedE=" + lineCollection + ", recCombinedE=" + receivedCombinedE);
            }

            TextFileScope.ClearTextFile(response);
            return true;
        }

        /// <summary>
        /// The coefficient read-back in ClosePage runs only if the input-route and inState checks
        /// both returned true.
        /// </summary>
        public override bool FormatPartition()
        {
            bool result = ReplaceDomain(603, "EQ input route", previousUserData);
            result = result && CleanSymbol(605, "EQ inState", dataMap);
            result = result && ClosePage();
            return result;
        }
    }
}
