/*
 * Keeps a local copy of a filter block's settings and mirrors it to the engine through a
 * connection: a list of biquads with four values each, a bypass flag and an output gain.
 * AttachAddin sends the whole block in one settings message. The FormatForm and HideMethod setters
 * send only their part, and NavigateWindow only updates the local copy. CleanTreeNode and
 * SortOptions ask the engine for its values and compare them with the local copy. The setters and
 * the full send take the base lock filterInitialized, so they run one at a time.
 */
namespace AudioEngine
{
    using System;
    using System.Collections.Generic;

    public abstract class ServerScope : DeviceAttribute, MenuInfo, DirectoryContext
    {
        private readonly int settingsMessageCode;
        private readonly int usedParameterCode;
        private readonly int inStateParameterCode;
        private readonly int bypassParameterCode;
        private readonly int inputRouteParameterCode;
        private readonly int checkMessageCode;
        private readonly int coefficientsMessageCode;
        private readonly List<IconConverter> biquads;
        private readonly int biquadCount; //Number of biquads
        private bool bypassed;
        private double outputGain; //Master output gain
        private readonly string eqName;

        protected ServerScope(ComponentSerializer connection, int index, int numBiquads, int baseId, int settingsCode, 
            int usedCode, int inStateCode, int bypassCode, int inputRouteCode, int baseCode, int checkCode, int coefficientsCode, 
            string name)
            : base(connection, index, baseCode, baseId)
        {
            eqName = name;
            biquadCount = numBiquads;
            // The list is filled once here and not resized elsewhere, so biquadCount,
            // biquads.Count and the message sizes below stay in step.
            biquads = [];
            for (var j = 0; j < biquadCount; j++)
            {
                biquads.Add(new IconConverter());
            }

            settingsMessageCode = settingsCode;
            usedParameterCode = usedCode;
            inStateParameterCode = inStateCode;
            bypassParameterCode = bypassCode;
            inputRouteParameterCode = inputRouteCode;
            checkMessageCode = checkCode;
            coefficientsMessageCode = coefficientsCode;
        }

        public int SplitStore => biquadCount;

        /// <summary>
        /// Returns the local copy to defaults without sending anything: bypass off, gain 1.0, each
        /// biquad reset and the route value from ResourceQueue.syncObjectCache. A later AttachAddin
        /// pushes these values to the engine.
        /// </summary>
        public override void CheckProject()
        {
            timerInstance = ResourceQueue.syncObjectCache;
            bypassed = false;

            foreach (var biquad in biquads)
            {
                biquad.DisconnectAspect();
            }

            outputGain = 1.0;
        }

        public override void AttachAddin(ComponentSerializer connection)
        {
            lock (filterInitialized)
            {
                // Capacity is 10 for the leading fields, 32 per biquad and 8 for the gain; with 4
                // biquads that is 10 + 128 + 8 = 146.
                var message = ImageHelper.PrintStub(settingsMessageCode, 10 + 32 * biquadCount + 8);
                message.ExitActivator(ExitDatabase);
                message.UncheckMethod(firstName);
                message.UncheckMethod(bypassed); //bypass
                message.ExitActivator(timerInstance);
                foreach (var biquad in biquads)
                {
                    message.UpdateDisk(biquad.A);
                    message.UpdateDisk(biquad.B);
                    message.UpdateDisk(biquad.C);
                    message.UpdateDisk(biquad.D);
                }

                message.UpdateDisk(ConnectActivity());
                connection.RemoveResource(message);
            }
        }

        protected void ShowAspect()
        {
            // Same layout as the settings message but without the used, bypass and route fields,
            // so the fixed part is 4; with 4 biquads that is 4 + 128 + 8 = 140.
            var message = ImageHelper.PrintStub(coefficientsMessageCode, 4 + 32 * biquadCount + 8);
            message.ExitActivator(ExitDatabase);
            foreach (var biquad in biquads)
            {
                message.UpdateDisk(biquad.A);
                message.UpdateDisk(biquad.B);
                message.UpdateDisk(biquad.C);
                message.UpdateDisk(biquad.D);
            }

            message.UpdateDisk(ConnectActivity());
            // Sent on the base connection activeManager, unlike AttachAddin, which uses the
            // connection it is given.
            activeManager.RemoveResource(message);
        }

        //Master bypass switch
        public bool FormatForm
        {
            set
            {
                lock (filterInitialized)
                {
                    bypassed = value;
                    OpenToolbox(bypassParameterCode, bypassed);
                }
            }
        }

        /// <summary>
        /// Stores four values for one biquad without sending them; they reach the engine with the
        /// next AttachAddin or gain change. An index outside 0..SplitStore-1 makes the list throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void NavigateWindow(int index, double a, double b, double c, 
            double d, double e)
        {
            lock (filterInitialized)
            {
                biquads[index].A = a;
                biquads[index].B = b;
                biquads[index].C = c;
                biquads[index].D = d;
            }
        }

        public double HideMethod
        {
            set
            {
                lock (filterInitialized)
                {
                    outputGain = value;
                    // Every gain change also resends all biquad coefficients, because the
                    // coefficients message carries them together with the gain.
                    ShowAspect();
                }
            }
        }

        /// <summary>
        /// Both sends and the check read the gain through this method, so an override changes what
        /// is sent and what is expected back in the same way.
        /// </summary>
        protected virtual double ConnectActivity() => outputGain;

        //Check the EQ settings in the OCP by requesting it tells us its settings
        //Used to make sure OCP has got settings that we think it has
        internal bool CleanTreeNode(FormSite connection)
        {
            var request = ImageHelper.PrintStub(checkMessageCode, 128);

            //Num is like an ID, the engine responds using the same number
            request.ExitActivator(ExitDatabase);

            // Blocks for up to 12 seconds while holding FormSite's replyLock, so only one such
            // request waits per connection.
            var reply = connection.SaveAssembly(request);
            if (reply == null)
            {
                return false; //Timeout! Message was never sent, or no reply/not noticed
            }

            //Num confirms this is the reply to the request we sent
            var replyNum = reply.IncreaseWindow();
            if (replyNum != ExitDatabase)
            {
                // On early false returns the reply is released before returning.
                Console.WriteLine("FAIL: check " + eqName + " coeffs: Num=" + ExitDatabase + ", recNum=" + replyNum);
                PathList.DeployAspect(reply);
                return false;
            }

            //Exactly conforming biquad coeffs
            for (var j = 0; j < biquads.Count; j++)
            {
                // Values are read in the order AttachAddin writes them, and Equals compares
                // exactly, so a value that differs in its last bit fails the check.
                var recA = reply.CloseWindow();
                var recB = reply.CloseWindow();
                var recC = reply.CloseWindow();
                var recD = reply.CloseWindow();
                if (recA.Equals(biquads[j].A) && recB.Equals(biquads[j].B) && recC.Equals(biquads[j].C) && recD.Equals(biquads[j].D))
                {
                    continue;
                }

                Console.WriteLine("FAIL: check " + eqName + " coeffs: Num=" + ExitDatabase + 
                    " BiquadNum=" + j + ", A=" + biquads[j].A + ", recA=" + recA + ", B=" + 
                    biquads[j].B + ", recB=" + recB + ", C=" + biquads[j].C + ", recC=" + recC + 
                    ", D=" + biquads[j].D + ", recD=" + recD);
                PathList.DeployAspect(reply);
                return false;
            }

            //Exactly conforming output gain
            var recGain = reply.CloseWindow();
            // A gain mismatch is only written to the console, and the method still returns true
            // once all biquads match.
            if (!recGain.Equals(ConnectActivity()))
            {
                Console.WriteLine("FAIL: check eq coeffs: Num=" + ExitDatabase + ", outputGain=" + 
                    ConnectActivity() + ", recCombinedE=" + recGain);
            }
            PathList.DeployAspect(reply);
            return true;
        }

        /// <summary>
        /// Checks run in this order: used flag, input route, inState, then coefficients. The
        /// &amp;&amp; stops at the first false, so no later requests are sent after a failure.
        /// </summary>
        public override bool SortOptions(FormSite connection)
        {
            var ok = JoinLine(connection, usedParameterCode, eqName + " used", firstName);
            ok = ok && RebuildTemplate(connection, inputRouteParameterCode, 
                eqName + " input route", timerInstance);
            ok = ok && JoinLine(connection, inStateParameterCode, eqName + " inState", bypassed);
            return ok && CleanTreeNode(connection);
        }
    }

}
