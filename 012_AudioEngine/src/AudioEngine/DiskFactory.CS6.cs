using AudioEngine;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Vocal chorus effect that keeps a local copy of every setting so it can be sent to the DSP in
    /// one block and read back for comparison. All fields are guarded by the m_lock monitor in
    /// the setters and in ResendMessages.
    /// </summary>
    public sealed class ChorusVocalProcess : StereoProcessBlock, IInOutProcess
    {
        private bool isOn;
        private double mix;
        private double lfoDelta;
        private double lfoDepth;
        private double width;
        private double wetVol;
        /// <summary>
        /// Four voice volumes; SetVoiceVol only accepts arrays of exactly this length, and
        /// ResendMessages, ClearPath and DeleteLine index slots 0 to 3 without checking.
        /// </summary>
        private double[] currentValues;

        /// <summary>
        /// initializes the object.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="dspId">
        /// ID that uniquely identifies the DSP
        /// instance that sent this object.
        /// </param>
        public ChorusVocalProcess(ISendsToConnections connection, int dspId)
            : base(connection, dspId, 2006, FixedRoutes.CHORUS_VOCAL_START_SLOT)
        {
            // Defaults are applied here so the fields and the voice volume array exist before any
            // setter or ResendMessages can read them.
            this.Init();
        }

        /// <summary>
        /// Resets the object to its default settings.
        /// </summary>
        public override void Init()
        {
            // Both input slots start as silence; Check later expects these same values
            // back from the DSP for inputs 0 and 1.
            m_inputRoute[0] = FixedRoutes.SILENCE;
            m_inputRoute[1] = FixedRoutes.SILENCE;
            // The effect starts switched on, so a freshly reset object reports "on" when read
            // back.
            isOn = true;

            this.mix = 0.0;
            this.lfoDelta = 0.0;
            this.lfoDepth = 0.0;
            this.width = 0.0;
            this.wetVol = 0.0;
            // A new array replaces any caller-supplied one, so after a reset the object no longer
            // shares an array passed to SetVoiceVol.
            this.currentValues = new double[4];
        }

        /// <summary>
        /// Sends the complete configuration of the vocal chorus object to the DSP.
        /// </summary>
        /// <param name="connection"></param>
        public override void ResendMessages(ISendsToConnections connection)
        {
            // Monitor.Enter with a ref flag sets the flag only once the lock is really taken, so
            // the finally block never calls Exit on a lock it does not hold.
            bool @lock = false;
            try
            {
                System.Threading.Monitor.Enter(this.m_lock, ref @lock);

                // create config message
                TxMessage configMsg = TxMessage.Allocate(2000, 128);

                // Field order here is the wire layout of config message 2000: record number, the
                // two input slots, the used flag, the on flag, five floats, then the four voice
                // volumes. Reordering breaks the DSP's parsing.
                configMsg.AddInt(Num);
                configMsg.AddInt(m_inputRoute[0]);
                configMsg.AddInt(m_inputRoute[1]);
                configMsg.AddBool(m_used);
                configMsg.AddBool(isOn);
                // Doubles are narrowed to float for the wire; DeleteLine and Check compare
                // against the same float casts so rounding does not cause false mismatches.
                configMsg.AddFloat((float)mix);
                configMsg.AddFloat((float)lfoDelta);
                configMsg.AddFloat((float)lfoDepth);
                configMsg.AddFloat((float)width);
                configMsg.AddFloat((float)wetVol);
                configMsg.AddFloat((float)currentValues[0]);
                configMsg.AddFloat((float)currentValues[1]);
                configMsg.AddFloat((float)currentValues[2]);
                configMsg.AddFloat((float)currentValues[3]);
                // Sent without ignoreIsOn, so nothing goes out while sending is disabled or the
                // connection is down.
                connection.SendMessage(configMsg, false);
            }
            finally
            {
                if (@lock)
                {
                    System.Threading.Monitor.Exit(this.m_lock);
                }
            }
        }
        /// <summary>Take on mode bypass or on mode.</summary>
        /// <value>if true then object is on, otherwise off.</value>
        public bool InState
        {
            set
            {
                // The same lock pattern in every setter keeps a field and the message built from
                // it consistent when several threads set values.
                bool @lock = false;
                try
                {
                    System.Threading.Monitor.Enter(this.m_lock, ref @lock);
                    // The field is stored before sending so a later full ResendMessages or Check
                    // readback uses the new value even if this send was dropped.
                    isOn = value;

                    // Even message codes set a value and the next odd code reads it back in
                    // Check (2004 sets on, 2005 reads it).
                    SendBoolMessage(2004, isOn);
                }
                finally
                {
                    if (@lock)
                    {
                        System.Threading.Monitor.Exit(this.m_lock);
                    }
                }
            }
        }

        /// <summary>Sets the mix.</summary>
        /// <value>The mix.</value>
        public double Mix
        {
            set
            {
                bool @lock = false;
                try
                {
                    System.Threading.Monitor.Enter(this.m_lock, ref @lock);
                    this.mix = value;

                    // 2008 sets the mix; Check reads it back with 2009 and compares against the
                    // same float cast.
                    SendFloatMessage(2008, (float)this.mix);
                }
                finally
                {
                    if (@lock)
                    {
                        System.Threading.Monitor.Exit(this.m_lock);
                    }
                }
            }
        }

        /// <summary>Sets the LFO delta.</summary>
        /// <value>The LFO delta.</value>
        public double LfoDelta
        {
            set
            {
                bool @lock = false;
                try
                {
                    System.Threading.Monitor.Enter(this.m_lock, ref @lock);
                    this.lfoDelta = value;

                    SendFloatMessage(2010, (float)this.lfoDelta);
                }
                finally
                {
                    if (@lock)
                    {
                        System.Threading.Monitor.Exit(this.m_lock);
                    }
                }
            }
        }

        /// <summary>Sets the LFO depth.</summary>
        /// <value>The LFO depth.</value>
        public double LfoDepth
        {
            set
            {
                bool @lock = false;
                try
                {
                    System.Threading.Monitor.Enter(this.m_lock, ref @lock);
                    this.lfoDepth = value;

                    SendFloatMessage(2012, (float)this.lfoDepth);
                }
                finally
                {
                    if (@lock)
                    {
                        System.Threading.Monitor.Exit(this.m_lock);
                    }
                }
            }
        }

        /// <summary>Sets the width.</summary>
        /// <value>The width.</value>
        public double Width
        {
            set
            {
                bool @lock = false;
                try
                {
                    System.Threading.Monitor.Enter(this.m_lock, ref @lock);
                    this.width = value;

                    SendFloatMessage(2014, (float)this.width);
                }
                finally
                {
                    if (@lock)
                    {
                        System.Threading.Monitor.Exit(this.m_lock);
                    }
                }
            }
        }

        /// <summary>Sets the wet volume.</summary>
        /// <value>The wet volume.</value>
        public double WetVol
        {
            set
            {
                bool @lock = false;
                try
                {
                    System.Threading.Monitor.Enter(this.m_lock, ref @lock);
                    this.wetVol = value;

                    SendFloatMessage(2016, (float)this.wetVol);
                }
                finally
                {
                    if (@lock)
                    {
                        System.Threading.Monitor.Exit(this.m_lock);
                    }
                }
            }
        }

        /// <summary>Sets an array of voice volumes.</summary>
        /// <param name="voiceVol"></param>
        public void SetVoiceVol(double[] voiceVol)
        {
            bool @lock = false;
            try
            {
                System.Threading.Monitor.Enter(this.m_lock, ref @lock);
                // Arrays of any other length are rejected and the stored volumes and DSP state
                // stay unchanged; a null array throws here instead.
                if (voiceVol.Length == 4)
                {
                    // The caller's array is kept, not copied, so later changes the caller makes to
                    // it show up in ResendMessages and DeleteLine without being sent.
                    this.currentValues = voiceVol;
                    // Called while the lock is still held so the four values sent match what was
                    // stored.
                    ClearPath();
                }
                else
                {
                    System.Console.WriteLine("ChorusVocalProcess.SetVoiceVol(): ERROR: Invalid array size");
                }
            }
            finally
            {
                if (@lock)
                {
                    System.Threading.Monitor.Exit(this.m_lock);
                }
            }
        }

        /// <summary>
        /// Sends a block of messages to DSP to upload values to the PLUGIN_Vocal_Chorus module.
        /// </summary>
        private void ClearPath()
        {
            // create config message
            TxMessage configMsg = TxMessage.Allocate(2018, 128);

            configMsg.AddInt(Num);
            configMsg.AddFloat((float)currentValues[0]);
            configMsg.AddFloat((float)currentValues[1]);
            configMsg.AddFloat((float)currentValues[2]);
            configMsg.AddFloat((float)currentValues[3]);
            m_connections.SendMessage(configMsg, false);
        }
        /// <summary>
        /// Used to read back the values of the vocal chorus.
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        internal bool DeleteLine(Connection connection)
        {
            // 2019 is the readback request for the voice volumes set by 2018; the reply carries
            // the record number followed by four floats.
            TxMessage configMsg = TxMessage.Allocate(2019, 128);
            configMsg.AddInt(Num);

            // Blocks up to 12 seconds; null means a timeout, a mismatched reply code, or nothing
            // sent because the link was down.
            ConnectionConverter rptMsg = connection.SendMessageWaitReply(configMsg, false);
            if (rptMsg == null)
            {
                // Send message and receive reply
                return false;
            }

            // parse the response packet
            int recNum = rptMsg.BatchBuildGroup();
            float[] recVoiceVol = new float[4];

            for (int voice = 0; voice < 4; voice++)
            {
                recVoiceVol[voice] = rptMsg.NavigateTextFile();
            }

            // The reply is handed back once all fields are read; the values already copied out are
            // still used in the check below.
            ConnectionConverter.HideTreeNode(rptMsg);

            // Exact float equality works because both sides come from the same double-to-float
            // cast of the stored values.
            if (recNum != Num ||
                 recVoiceVol[0] != (float)currentValues[0] ||
                 recVoiceVol[1] != (float)currentValues[1] ||
                 recVoiceVol[2] != (float)currentValues[2] ||
                 recVoiceVol[3] != (float)currentValues[3])
            {
                System.Console.WriteLine("FAIL: check vocal chorus voice vol: recNum=" +
                                         recNum + ", Num=" +
                                         Num +
                                         ", recVoiceVol = [" + recVoiceVol[0] +
                                         ", " + recVoiceVol[1] +
                                         ", " + recVoiceVol[2] +
                                         ", " + recVoiceVol[3] + "]" +
                                         ", voiceVol = [" + currentValues[0] +
                                         ", " + currentValues[1] +
                                         ", " + currentValues[2] +
                                         ", " + currentValues[3] + "]");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Verifies the operation and configuration of the module by reading back all of its settings.
        /// (Note: this verifies the messages sent from the DSP to the OCP, but does not verify
        /// that the OCP can correctly parse those messages.)
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public override bool Check(Connection connection)
        {
            // The && chain stops at the first failed check, so later settings are not read back
            // and only the first mismatch is reported.
            bool success = CheckSIntIntInt(connection, 2007, "vocal chorus inputL", 0, 0, m_inputRoute[0]);
            success = success && CheckSIntIntInt(connection, 2007, "vocal chorus inputR", 1, 1, m_inputRoute[1]);
            success = success && CheckBool(connection, 2003, "vocal chorus used", m_used);
            success = success && CheckBool(connection, 2005, "vocal chorus inState", isOn);
            success = success && CheckFloat(connection, 2009, "vocal chorus mix", (float)mix);
            success = success && CheckFloat(connection, 2011, "vocal chorus lfoDelta", (float)lfoDelta);
            success = success && CheckFloat(connection, 2013, "vocal chorus lfoDepth", (float)lfoDepth);
            success = success && CheckFloat(connection, 2015, "vocal chorus width", (float)width);
            success = success && CheckFloat(connection, 2017, "vocal chorus wetVol", (float)wetVol);
            success = success && DeleteLine(connection);
            return success;
        }
    }
}
