/*
 * Holds a parametric EQ made of four cascades, each with coefficients A to D, plus one combined
 * gain, and mirrors them to a DSP component. CheckProject resets the enable flag, every cascade
 * and the gain, and AttachAddin sends all of it in one message. NavigateWindow only stores one
 * cascade's coefficients; setting the combined gain is what sends every cascade and the gain
 * through ShowAspect. SortOptions checks the route and the enable flag, and then CleanTreeNode
 * reads the remote coefficients and compares them with the local list.
 */
using System;
using PRIRORA.UtilsLib;
using NetworkUtils;
using NetworkTypes;
using PRIRORA.IODevice;
using System.Collections.Generic;
using System.Linq;
using AudioEngine.Core.DSP;

namespace AudioEngine
{
    /// <summary>
    /// DSP side of a parametric EQ built from a cascade of biquad filters.
    /// Each cascade is described by its A/B/C/D values, and the whole EQ
    /// shares a combined gain factor.
    /// </summary>
    public sealed class ReferenceService : DeviceAttribute, MenuInfo, DirectoryContext
	{
        private bool inState;
        private double combinedGain;
        /// <summary>
        /// One entry per cascade, filled once in the constructor; no shown code resizes the list,
        /// so its count stays at SplitStore.
        /// </summary>
        private readonly List<IconConverter> cascades = new List<IconConverter>();


        public ReferenceService(
            ComponentSerializer compositeSerializer 
	        ,int componentCacheIndex
	        )
            : base(compositeSerializer, componentCacheIndex, 602, ResourceQueue.outputLength)
        {
            // The cascades must exist before CheckProject runs, because CheckProject resets each
            // list entry and would reset nothing on an empty list.
            for (int j = 0; j < SplitStore; ++j )
            {
                cascades.Add(new IconConverter());
            }

            CheckProject();
        }


        #region Private Props and Methods allow configuration per app:


        /// <summary>
        /// Fixed at 4, so the constructor creates four cascades and each full message carries four
        /// sets of A to D.
        /// </summary>
        public int SplitStore
        {
            get { return 4; }
        }

        public override void CheckProject()
        {
            timerInstance = ResourceQueue.syncObjectCache;

            inState = false;

            foreach (IconConverter eqBiquad in cascades)
            {
                eqBiquad.DisconnectAspect();
            }

            // The combined gain resets to 1.0, not 0, so a freshly reset EQ scales by one.
            combinedGain = 1.0;
        }


        public override void AttachAddin( ComponentSerializer compositeSerializer )
        {
            ImageHelper	write;

            lock (filterInitialized)
            {
                write = ImageHelper.PrintStub(600, 145);


                write.ExitActivator(ExitDatabase);
                write.ExitActivator(timerInstance);
                write.UncheckMethod( inState );

                // Each cascade adds four doubles in A, B, C, D order, and the gain follows;
                // CleanTreeNode expects the same order in its reply.
                foreach (IconConverter eqBiquad in cascades)
                {
                    write.UpdateDisk(eqBiquad.A);
                    write.UpdateDisk(eqBiquad.B);
                    write.UpdateDisk(eqBiquad.C);
                    write.UpdateDisk(eqBiquad.D);
                }
    
                write.UpdateDisk( combinedGain ); 

                compositeSerializer.RemoveResource(write);
            }
        }


        #endregion


        #region Parameter getters/setters (should ensure that these are polite! (doesn't matter here))


        /// <summary>
        /// Section enable/disable setting
        /// </summary>
        public bool FormatForm
        {
            set 
            {
                lock (filterInitialized)
                {
                    inState = value; 
                    OpenToolbox(604, inState);
                }
            }
        }


        /// <summary>
        /// Updates the coefficients of one of the cascades.
        /// </summary>
        public void NavigateWindow( int cascadeIndex, double a, double b, double c, double d, double e )
        {
            // This only stores the values, and nothing is sent until HideMethod is set, so set
            // every cascade first and then the gain. The index must lie between 0 and SplitStore -
            // 1, or the list indexer throws ArgumentOutOfRangeException.
            lock (this.filterInitialized)
            {
                cascades[cascadeIndex].A = a;
                cascades[cascadeIndex].B = b;
                cascades[cascadeIndex].C = c;
                cascades[cascadeIndex].D = d;
            }
        }




        /// <summary>
        /// Sets the combined gain factor and transmits the coefficients.
        /// </summary>
        public double HideMethod
        {
            set
            {
                lock (filterInitialized)
                {
                    combinedGain = value;
                    // Called while the lock is held, so all coefficients are read in one
                    // consistent pass.
                    ShowAspect();
                }
            }
        }


        /// <summary>
        /// Transmits the current cascade coefficients and combined gain
        /// </summary>
        private void ShowAspect()
        {

            // Unlike AttachAddin, this message carries no route or enable flag, only the number,
            // the coefficients and the gain.
            ImageHelper tx = ImageHelper.PrintStub(606, 140);

            tx.ExitActivator(ExitDatabase);

            foreach (IconConverter eqBiquad in cascades)
            {
                tx.UpdateDisk(eqBiquad.A);
                tx.UpdateDisk(eqBiquad.B);
                tx.UpdateDisk(eqBiquad.C);
                tx.UpdateDisk(eqBiquad.D);
            }

            tx.UpdateDisk(combinedGain);

            // Sent through activeManager because the setter that calls this method has no
            // serializer argument.
            activeManager.RemoveResource(tx);
        }



        /// <summary>
        /// Reads back the EQ coeffs from the DSP and checks them against
        /// the local per cascade store
        /// </summary>
        internal bool CleanTreeNode(FormSite compositeSerializer)
        {
            ImageHelper tx = ImageHelper.PrintStub(607, 128);

            tx.ExitActivator(ExitDatabase);

            // SaveAssembly returns the reply as a rented PathList, or null, which counts as a
            // failed check; every path that gets a reply returns it with DeployAspect.
            PathList rx = compositeSerializer.SaveAssembly(tx);     // Ask to be sent the msg we just transmitted
            if (rx == null)
            {
                return false;
            }

            Int32 recNum = rx.IncreaseWindow();                                  // Read: msg num
            double readA, readB, readC, readD, readCombinedE;
            // The first Int32 must echo this component's number. For example, an ExitDatabase of 5
            // with a reply of 6 logs a failure and returns false before any coefficient is read.
            if (recNum != ExitDatabase)
            {
                Console.WriteLine("FAIL: check eq coeffs: Num=" + ExitDatabase + ", recNum=" + recNum);
                PathList.DeployAspect(rx);
                return false;
            }
            else
            {
                for (int j = 0; j < cascades.Count; ++j )
                {
                    readA = rx.CloseWindow();
                    readB = rx.CloseWindow();
                    readC = rx.CloseWindow();
                    readD = rx.CloseWindow();

                    // The comparison uses exact double Equals, so any change in the round trip
                    // counts as a mismatch and stops the check at the first cascade that differs.
                    if (!readA.Equals(cascades[j].A) || !readB.Equals(cascades[j].B) || !readC.Equals(cascades[j].C) || !readD.Equals(cascades[j].D))
                    {
                        Console.WriteLine("FAIL: check eq coeffs: Num=" + ExitDatabase
                                                                        + " BiquadNum=" + j
                                                                        + ", A=" + cascades[j].A + ", recA=" + readA
                                                                        + ", B=" + cascades[j].B + ", recB=" + readB
                                                                        + ", C=" + cascades[j].C + ", recC=" + readC
                                                                        + ", D=" + cascades[j].D + ", recD=" + readD);
                        PathList.DeployAspect(rx);
                        return false;
                    }
                }

                readCombinedE = rx.CloseWindow();
                // A gain mismatch is only logged, and the method still returns true.
                if (!readCombinedE.Equals(combinedGain))
                {
                    Console.WriteLine("FAIL: check eq coeffs: Num=" + ExitDatabase + ", combinedE=" + combinedGain + ", recCombinedE=" + readCombinedE);
                }
                PathList.DeployAspect(rx);
            }

            return true;
        }



        #endregion

        #region DirectoryContext methods


        public override bool SortOptions(FormSite compositeSerializer )
        {
            // Returns at once if the route check fails, so the remote coefficients are read only
            // after both the route check and the enable-flag check pass.
            bool cEQAOk = RebuildTemplate(compositeSerializer, 603, "EQ input route", timerInstance);
            if (!cEQAOk)
            {
                return false;
            }

            cEQAOk = cEQAOk && JoinLine(compositeSerializer, 605, "EQ inState", inState);

            cEQAOk = cEQAOk && CleanTreeNode(compositeSerializer);

            return cEQAOk;
        }

        #endregion
    }
}
