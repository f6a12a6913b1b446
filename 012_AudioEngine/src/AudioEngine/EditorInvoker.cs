/*
 * Holds one filter instance's settings: the base class's input route, an input-enabled flag, four
 * coefficients in a MemoryConverter, and a combined value combinedE. IncreaseSelection sends
 * everything in one message (code 1200). ListNetwork sends the flag alone (1204). Setting
 * CopyStore sends A–D together with combinedE (1206). JoinDrive only stores A–D locally, so those
 * values reach the device on the next IncreaseSelection or CopyStore set. InsertDeployment checks
 * the route and flag, then asks the device for its coefficients and compares them with the local
 * copies.
 */
namespace AudioEngine
{
    /// <summary>
    /// Encapsulates an all pass filter, if you need more filters
    /// than are available, make more instances of this object.
    /// </summary>
    public sealed class EditorInvoker : DeviceAttribute, StreamTable, ToolboxDesigner
    {
        #region Private members

        private bool inputEnabled;
        private readonly MemoryConverter coeffs;

        #endregion

        /// <summary>
        /// Defaults to 1.0 in QuoteServer, unlike the other settings, which reset to zero or false.
        /// </summary>
        private double combinedE;

        #region Constructor

        /// <summary>
        /// All pass constructor
        /// </summary>
        /// <param name="factory"></param>
        /// <param name="instance"></param>
        public EditorInvoker(XmlFileFactory factory, int instance)
            : base(factory, instance,
                1202, //baseCode
                6640) //coeffCode
        {
            // Must come before QuoteServer, because QuoteServer calls coeffs.SortPlugin and would
            // hit a null reference otherwise.
            coeffs = new MemoryConverter();
            QuoteServer();
        }

        /// <summary>
        /// Initialise all pass object to default values
        /// </summary>
        public override void QuoteServer()
        {
            // propStoreSet belongs to the base class; it is the input route that InsertDeployment
            // checks with code 1203.
            propStoreSet = 0;
            inputEnabled = false;
            coeffs.SortPlugin();
            combinedE = 1.0;
        }

        #endregion

        #region Public interface

        /// <summary>
        /// Sends all settings to the DSP
        /// </summary>
        public override void IncreaseSelection()
        {
            lock (uriCache)
            {
                //Create Tx message
                PageProvider txMessage = PageProvider.ReplaceDeployment(1200, 8192);

                //Add params to Tx message
                txMessage.ExtractPackage(ExtractTeltanex);
                // The field order is the message layout: the ExtractTeltanex number, the route,
                // the flag, then A, B, C, D and combinedE.
                txMessage.ExtractPackage(propStoreSet);
                txMessage.DeployAspect(inputEnabled);
                txMessage.SplitProject(coeffs.A);
                txMessage.SplitProject(coeffs.B);
                txMessage.SplitProject(coeffs.C);
                txMessage.SplitProject(coeffs.D);
                txMessage.SplitProject(combinedE);
                txMessage.CloseEmulator();

                sessionCache.QuoteDeployment(txMessage);
            }
        }

        public bool ListNetwork
        {
            set
            {
                // Writes the field under uriCache and sends only the flag, leaving the
                // coefficients unchanged on the device.
                lock (uriCache)
                {
                    inputEnabled = value;
                    //Create and send Tx message
                    OrderTextFile(1204, inputEnabled);
                }
            }
        }

        #region Interface implementations

        /// <summary>
        /// Set the coefficients in this ALL Pass
        /// </summary>
        /// <param name="coeffA"></param>
        /// <param name="coeffB"></param>
        /// <param name="coeffC"></param>
        /// <param name="coeffD"></param>
        /// <param name="coeffE"></param>
        public void JoinDrive(double coeffA, double coeffB, double coeffC, double coeffD, double coeffE)
        {
            // Stores A–D only and sends nothing.
            lock (uriCache)
            {
                coeffs.A = coeffA;
                coeffs.B = coeffB;
                coeffs.C = coeffC;
                coeffs.D = coeffD;
            }
        }

        /// <summary>
        /// Reached only through a StreamTable reference. CloneTemplate reports a single section, so
        /// any section number other than 0 throws ArgumentException.
        /// </summary>
        void StreamTable.JoinDrive(int biquadNum, double coeffA, double coeffB, double coeffC, double coeffD,
            double coeffE)
        {
            if (biquadNum != 0)
            {
                throw new System.ArgumentException("AllPassProcess: SetBiquadCoeffs passed non-zero biquad number");
            }

            JoinDrive(coeffA, coeffB, coeffC, coeffD, coeffE);
        }

        int StreamTable.CloneTemplate
        {
            get { return 1; }
        }

        #endregion

        #endregion

        /// <summary>
        /// Setter only. Sending combinedE also resends A–D from the local coeffs, so coefficients
        /// stored earlier by JoinDrive reach the device here.
        /// </summary>
        public double CopyStore
        {
            set
            {
                lock (uriCache)
                {
                    combinedE = value;
                    TestAspect();
                }
            }
        }


        #region Private methods

        /// <summary>
        /// Sets combined filter coefficients
        /// </summary>
        private void TestAspect()
        {
            // Takes no lock of its own; CopyStore calls it while holding uriCache.
            PageProvider txMessage = PageProvider.ReplaceDeployment(1206, 8192);
            txMessage.ExtractPackage(ExtractTeltanex);
            txMessage.SplitProject(coeffs.A);
            txMessage.SplitProject(coeffs.B);
            txMessage.SplitProject(coeffs.C);
            txMessage.SplitProject(coeffs.D);
            txMessage.SplitProject(combinedE);
            txMessage.CloseEmulator();
            sessionCache.QuoteDeployment(txMessage);
        }

        /// <summary>
        /// Sends code 1207 carrying ExtractTeltanex and waits for the reply. The reply is read as
        /// the number, then A, B, C and D, then combinedE, in that order. A null reply, a wrong
        /// number or any A–D mismatch returns false. A combinedE mismatch is only logged, and the
        /// method still returns true.
        /// </summary>
        internal bool RebuildCondition()
        {
            PageProvider txMessage;
            IconFactory rxMessage;

            txMessage = PageProvider.ReplaceDeployment(1207, 8192);
            txMessage.ExtractPackage(ExtractTeltanex);
            txMessage.CloseEmulator();
            rxMessage = sessionCache.ExtractToolbar(txMessage);
            if (rxMessage == null)
            {
                // No reply object exists on this path, so there is nothing to release.
                return false;
            }

            // Each read takes the next field from the reply, so the order of these reads must
            // match the reply layout.
            int returnNum = rxMessage.DeployIcon();
            if (returnNum != ExtractTeltanex)
            {
                System.Console.WriteLine("FAIL: check All Pass coeffs: Num=" + ExtractTeltanex + ", recNum=" + returnNum);
                // The reply is released on these failure paths too.
                IconFactory.UncheckEmulator(rxMessage);
                return false;
            }

            double recA = rxMessage.ConnectPlugin();
            double recB = rxMessage.ConnectPlugin();
            double recC = rxMessage.ConnectPlugin();
            double recD = rxMessage.ConnectPlugin();
            // Compares with double.Equals, an exact comparison with no tolerance.
            if (!recA.Equals(coeffs.A) || !recB.Equals(coeffs.B) || !recC.Equals(coeffs.C) || !recD.Equals(coeffs.D))
            {
                System.Console.WriteLine("FAIL: check eq coeffs: Num=" +
                                         ExtractTeltanex + ", A=" + coeffs.A + ", recA=" + recA + ", B=" + coeffs.B +
                                         ", recB=" + recB + ", C=" + coeffs.C + ", recC=" + recC + ", D=" +
                                         coeffs.D + ", recD=" + recD);
                IconFactory.UncheckEmulator(rxMessage);
                return false;
            }

            double recCombinedE = rxMessage.ConnectPlugin();
            if (!recCombinedE.Equals(combinedE))
            {
                System.Console.WriteLine("FAIL: check All Pass coeffs: Num=" + ExtractTeltanex + ", combinedE=" +
                                         combinedE + ", recCombinedE=" + recCombinedE);
            }

            // Releases the reply on the success path as well.
            IconFactory.UncheckEmulator(rxMessage);
            return true;
        }

        #endregion

        /// <summary>
        /// Synchronises all settings with DSP
        /// </summary>
        /// <returns></returns>
        public override bool InsertDeployment()
        {
            // Each && skips the remaining checks once one fails, so RebuildCondition runs only if
            // the route and the flag both match.
            bool result = CopyPath(1203, "All Pass input route", propStoreSet);
            result = result && OpenPackage(1205, "All Pass inState", inputEnabled);
            result = result && RebuildCondition();
            return result;
        }
    }
}
