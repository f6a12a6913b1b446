using System;
using System.Collections.Generic;
using System.Linq;
using Parameter;
using PRIRORA.Assigner;
using PRIRORA.PriroraAdministration;
using PRIRORA.PriroraCommunication;

namespace AudioEngine
{
    /// <summary>
    /// Abstract base class for EQ parameter control.  Derived classes include
    /// ConnectionQueue and WindowConverter.
    /// </summary>
    public abstract class AspectInfo : DeviceAttribute, StreamTable, ToolboxDesigner
    {
        /// <summary>
        /// Create an EQ parameter manager.
        /// </summary>
        /// <param name="reader">PriroraCommunication object for this object.</param>
        /// <param name="devNum">Number of the Prirora device on which this EQ resides.</param>
        /// <param name="numbands">Number of bands in this EQ</param>
        /// <param name="usedid">Prirora parameter where the "Used" bypass flag is kept for this EQ.</param>
        /// <param name="inputid">Prirora parameter used to send all settings of this EQ.</param>
        /// <param name="aid">Prirora parameter where the "used" flag of this EQ is read back.</param>
        /// <param name="bid">Prirora parameter where the use flag state of this EQ is read back.</param>
        /// <param name="eqcollectionid">Prirora parameter where the use flag of this EQ is set.</param>
        /// <param name="syncmethodid">Prirora parameter where the input route of this EQ is read back.</param>
        /// <param name="controlid">Prirora Parameter where the Eq coefficient update flag for this EQ is kept.</param>
        /// <param name="readcoeffsid">Prirora parameter used to read back the biquad coefficients.</param>
        /// <param name="writecoeffsid">Prirora parameter used to send the biquad coefficients and gain.</param>
        /// <param name="eqdispVersion">Name of this Eq used in check messages.</param>
        protected AspectInfo(XmlFileFactory reader, Int32 devNum, Int32 numbands, Int32 usedid,
            Int32 inputid, Int32 aid, Int32 bid, Int32 eqcollectionid, Int32 syncmethodid,
            Int32 controlid, Int32 readcoeffsid, Int32 writecoeffsid, string eqdispVersion)
            : base(reader, devNum, controlid, usedid)
        {
            // The name is only used to label check failure messages.
            outputHandle = eqdispVersion;
            // Fixes the biquad count; biquads are created once here and never added or removed.
            previousPropStore = numbands;

            biquads = new System.Collections.Generic.List<MemoryConverter>();
            // One MemoryConverter per band, so the list length always equals previousPropStore.
            for (int n = 0; n < previousPropStore; n++)
            {
                biquads.Add(new MemoryConverter());
            }

            parentLine = inputid;
            userDataID = aid;
            idCollection = bid;
            uriInstance = eqcollectionid;
            namesCache = syncmethodid;
            keywordsID = readcoeffsid;
            lineList = writecoeffsid;
        }

        /// <summary>
        /// Number of biquads used by this Eq
        /// </summary>
        public Int32 CloneTemplate => previousPropStore;

        /// <summary>
        /// Set this Eq to it's initial state: off, the common system gain=0.0
        /// </summary>
        public override void QuoteServer()
        {
            // Back to the default state: input route 0, use flag off, every biquad cleared and the
            // combined gain at 1.0.
            propStoreSet = 0;
            cancelCount = false;
            foreach (MemoryConverter biquad in biquads)
                biquad.SortPlugin();
            previousColor = 1.0;
        }

        /// <summary>
        /// Use the object properties to update the Prirora parameters for this EQ.
        /// </summary>
        public override void IncreaseSelection()
        {
            lock (uriCache)
            {
                // The full-state message layout is device number, port number, use flag, input
                // route, then A, B, C and D for each biquad in list order, then the output gain.
                // The device reads it in that order, so fields must not be reordered.
                PageProvider mock = PageProvider.ReplaceDeployment(parentLine, 8192);
                mock.ExtractPackage(ExtractTeltanex); //deviceNumber
                mock.DeployAspect(pathCache);       //port number
                mock.DeployAspect(cancelCount);       //use flag
                mock.ExtractPackage(propStoreSet);       //input path number
                foreach (MemoryConverter biquad in biquads)
                {
                    mock.SplitProject(biquad.A);
                    mock.SplitProject(biquad.B);
                    mock.SplitProject(biquad.C);
                    mock.SplitProject(biquad.D);
                }
                // LoadAspect is virtual, so the gain sent here may be scaled by a derived class.
                mock.SplitProject(LoadAspect());
                mock.CloseEmulator();
                sessionCache.QuoteDeployment(mock, false);
            }
        }

        protected void TestAspect()
        {
            // The coefficient-only message has the same order as the full message, minus the port,
            // use flag and input route fields.
            PageProvider mock = PageProvider.ReplaceDeployment(lineList, 8192);
            mock.ExtractPackage(ExtractTeltanex);
            foreach (MemoryConverter biquad in biquads)
            {
                mock.SplitProject(biquad.A);
                mock.SplitProject(biquad.B);
                mock.SplitProject(biquad.C);
                mock.SplitProject(biquad.D);
            }
            mock.SplitProject(LoadAspect());
            mock.CloseEmulator();
            sessionCache.QuoteDeployment(mock, false);
        }

        /// <summary>
        /// Sets the use flag which bypasses the Eq when use is false.
        /// </summary>
        public bool ListNetwork
        {
            set
            {
                lock (uriCache)
                {
                    // Stored under the lock before sending, so IncreaseSelection and
                    // InsertDeployment use the same value that was written.
                    cancelCount = value;
                    OrderTextFile(uriInstance, cancelCount);
                }
            }
        }

        /// <summary>
        /// Update a biquad section to modify the Eq.
        /// </summary>
        /// <param name="ind">Biquad index to set.</param>
        /// <param name="a">The biquad "A" constant.</param>
        /// <param name="b">The biquad "B" constant.</param>
        /// <param name="c">The biquad "C" constant.</param>
        /// <param name="d">The biquad "D" constant.</param>
        /// <param name="e">Not used.</param>
        public void JoinDrive(Int32 ind, Double a, Double b, Double c, Double d, Double e)
        {
            lock (uriCache)
            {
                // Only stored here; nothing goes to the device until TestAspect or
                // IncreaseSelection runs. An index outside 0..CloneTemplate-1 throws from the list
                // indexer.
                biquads[ind].A = a;
                biquads[ind].B = b;
                biquads[ind].C = c;
                biquads[ind].D = d;
            }
        }

        /// <summary>
        /// The gain applied by the Eq after all the biquads have
        /// been applied.  Usually 1.0, but can be set to a 
        /// lower value to prevent clipping.
        /// </summary>
        public Double CopyStore
        {
            set
            {
                lock (uriCache)
                {
                    // Setting the gain resends every biquad coefficient with it.
                    previousColor = value;
                    TestAspect();
                }
            }
        }

        /// <summary>
        /// Return the eq state
        /// </summary>
        /// <returns></returns>
        protected virtual Double LoadAspect()
        {
            return previousColor;
        }

        /// <summary>
        /// Reads the Eq coefficients back from the device and compares them
        /// with the stored values.
        /// </summary>
        internal bool RebuildCondition()
        {
            // The read-back request carries only the device number; the reply is expected in the
            // same layout as the write message.
            PageProvider mock = PageProvider.ReplaceDeployment(keywordsID, 8192);
            mock.ExtractPackage(ExtractTeltanex); //deviceNumber
            mock.CloseEmulator();
            IconFactory resp
                    = sessionCache.ExtractToolbar(mock, false);
            if (resp == null)
                return false;

            // The first value in the reply is compared with the device number, not with the biquad
            // count.
            Int32 cnt = resp.DeployIcon();
            Int32 n;
            Double gottenA;
            Double gottenB;
            Double gottenC;
            Double gottenD;
            Double gottenCombE;
            if (cnt != ExtractTeltanex)
            {
                Console.WriteLine("FAIL: check " +
                    outputHandle + " coeffs: Num=" + ExtractTeltanex + ", recNum=" + cnt);
                // Returns early here, and on a coefficient mismatch, after calling
                // IconFactory.UncheckEmulator on the reply.
                IconFactory.UncheckEmulator(resp);
                return false;
            }
            // Four values are read per biquad, in A, B, C, D order, matching the write order.
            for (n = 0; n < biquads.Count; n++)
            {
                gottenA = resp.ConnectPlugin();
                gottenB = resp.ConnectPlugin();
                gottenC = resp.ConnectPlugin();
                gottenD = resp.ConnectPlugin();
                // Exact Equals comparison: any change to a value on the way back counts as a
                // mismatch.
                if (!gottenA.Equals(biquads[n].A) || !gottenB.Equals(biquads[n].B)
                    || !gottenC.Equals(biquads[n].C) || !gottenD.Equals(biquads[n].D))
                {
                    Console.WriteLine("FAIL: check " +
                        outputHandle + " coeffs: Num=" + ExtractTeltanex + " BiquadNum=" + n
                        + ", A=" + biquads[n].A + ", recA=" + gottenA + ", B=" + biquads[n].B
                        + ", recB=" + gottenB + ", C=" + biquads[n].C + ", recC=" + gottenC
                        + ", D=" + biquads[n].D + ", recD=" + gottenD);
                    IconFactory.UncheckEmulator(resp);
                    return false;
                }
            }
            gottenCombE = resp.ConnectPlugin();
            // A gain mismatch is only logged and does not make the check fail.
            if (!gottenCombE.Equals(LoadAspect()))
            {
                Console.WriteLine("FAIL: check eq coeffs: Num=" + ExtractTeltanex + ", outputGain=" + LoadAspect() + ", recCombinedE=" + gottenCombE);
            }

            IconFactory.UncheckEmulator(resp);
            return true;
        }

        /// <summary>
        /// Check that this Eq module is tagged as used and verify that the biquad Eqs were
        /// correctly read from device.
        /// </summary>
        /// <returns>True if used, else false.</returns>
        public override bool InsertDeployment()
        {
            // The checks short-circuit, so the first failure stops the later reads, including the
            // coefficient read-back.
            bool retVal = OpenPackage(userDataID, outputHandle + " used", pathCache);
            retVal = retVal && CopyPath(namesCache, outputHandle + " input route", propStoreSet);
            retVal = retVal && OpenPackage(idCollection, outputHandle + " inState", cancelCount);
            return retVal && RebuildCondition();
        }

        /// <summary>
        /// Prirora parameter used to send all settings of this EQ.
        /// </summary>
        private readonly Int32 parentLine;

        /// <summary>
        /// Prirora parameter where the "used" flag of this EQ is read back.
        /// </summary>
        private readonly Int32 userDataID;

        /// <summary>
        ///  Prirora parameter where the use flag state of this EQ is read back.
        /// </summary>
        private readonly Int32 idCollection;

        /// <summary>
        ///  Prirora parameter where the use flag of this EQ is set.
        /// </summary>
        private readonly Int32 uriInstance;

        /// <summary>
        ///  Prirora parameter where the input route of this EQ is read back.
        /// </summary>
        private readonly Int32 namesCache;

        /// <summary>
        /// Prirora parameter used to read back the biquad coefficients of this EQ.
        /// </summary>
        private readonly Int32 keywordsID;

        /// <summary>
        /// Prirora parameter used to send the biquad coefficients and gain of this EQ.
        /// </summary>
        private readonly Int32 lineList;

        /// <summary>
        /// List of biquad sections, where the terms are stored for an IIR eq
        /// </summary>
        private readonly System.Collections.Generic.List<MemoryConverter> biquads;

        /// <summary>
        /// Number of biquads this Eq uses
        /// </summary>
        private readonly Int32 previousPropStore;

        /// <summary>
        /// Flag for the use of this Eq or not.
        /// </summary>
        private bool cancelCount;

        /// <summary>
        /// Storage of the previous combined gain control so that the Eq can
        /// be toggled between off and on without losing the gain setting.
        /// </summary>
        private double previousColor;

        /// <summary>
        /// Name of this Eq used in check messages.
        /// </summary>
        private readonly string outputHandle;

    }
}
