using System;


namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Guitar chorus process with LFO, low/mid/high taps, width, bass gain and high-pass coefficient.
    /// </summary>
    public sealed class ChorusGuitarProcess : StereoProcessBlock, IInOutProcess
    {
        private bool  inState;
        private double mix;
        private double lfoDelta;
        private double[] lfoFMDelta;
        private double lfoDepth;
        private double[] tapsLow;
        private double[] tapsMid;
        private double[] tapsHigh;
        private double width;
        private double bassGain;
        private double coeffHP;

        /// <summary>
        /// 2106 is the route message code of both inputs; the outputs start at the guitar chorus slot.
        /// </summary>
        public ChorusGuitarProcess(ISendsToConnections connections, int deviceID)
            : base(connections, deviceID, 2106, FixedRoutes.CHORUS_GUITAR_START_SLOT)
        {
            Init();

        }

        public override void Init()
        {
            m_inputRoute[0] = 0;
            m_inputRoute[1] = 0;
            // Unlike the bus compressor, the chorus starts bypassed with every coefficient 0.
            inState = false;
            mix = 0.0;
            lfoDelta = 0.0;
            // Array lengths are fixed, with 3 FM deltas and 5 taps per band; ResendMessages writes
            // exactly these many elements and the setters reject other lengths.
            lfoFMDelta = new double[3];
            lfoDepth = 0.0;
            tapsLow = new double[5];
            tapsMid = new double[5];
            tapsHigh = new double[5];
            width = 0.0;
            bassGain = 0.0;
            coeffHP = 0.0;
        }

        /// <summary>
        /// Resends the whole block under 2100. The write order is the layout the DSP reads;
        /// mix, depth, width and bass gain are written as double and the rest as float.
        /// </summary>
        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                TxMessage writer = TxMessage.Allocate(2100, 8192);
                writer.AddInt(Num);
                writer.AddBool(m_used);
                writer.AddBool(inState);
                writer.AddInt(m_inputRoute[0]);
                writer.AddInt(m_inputRoute[1]);
                writer.AddDouble(mix);
                writer.AddFloat((float)lfoDelta);
                writer.AddFloat((float)lfoFMDelta[0]);
                writer.AddFloat((float)lfoFMDelta[1]);
                writer.AddFloat((float)lfoFMDelta[2]);
                writer.AddDouble(lfoDepth);
                writer.AddFloat((float)tapsLow[0]);
                writer.AddFloat((float)tapsLow[1]);
                writer.AddFloat((float)tapsLow[2]);
                writer.AddFloat((float)tapsLow[3]);
                writer.AddFloat((float)tapsLow[4]);
                writer.AddFloat((float)tapsMid[0]);
                writer.AddFloat((float)tapsMid[1]);
                writer.AddFloat((float)tapsMid[2]);
                writer.AddFloat((float)tapsMid[3]);
                writer.AddFloat((float)tapsMid[4]);
                writer.AddFloat((float)tapsHigh[0]);
                writer.AddFloat((float)tapsHigh[1]);
                writer.AddFloat((float)tapsHigh[2]);
                writer.AddFloat((float)tapsHigh[3]);
                writer.AddFloat((float)tapsHigh[4]);
                writer.AddDouble(width);
                writer.AddDouble(bassGain);
                writer.AddFloat((float)coeffHP);
                connectionsForResend.SendMessage(writer, false);
            }
        }


        /// <summary>
        /// Values are read back at the setter code + 1, for example 0x83C for mix is read
        /// back at 0x83D. The &amp;&amp; chain stops at the first failure.
        /// </summary>
        public override bool Check(Connection connection)
        {
            // Both inputs are read back at 0x83B, which is the route slot 2106 + 1, told apart by route
            // index.
            bool errorCode = CheckSIntIntInt(connection, 0x83B, "guitar chorus inputL", 0, 0, m_inputRoute[0]);
            errorCode = errorCode && CheckSIntIntInt(connection, 0x83B, "guitar chorus inputR", 1, 1, m_inputRoute[1]);
            errorCode = errorCode && CheckBool(connection, 0x837, "guitar chorus used", m_used);
            errorCode = errorCode && CheckBool(connection, 0x839, "guitar chorus inState", inState);
            // Double-valued parameters are checked through CheckDouble, while float ones use
            // CheckFloat.
            errorCode = errorCode && CheckDouble(connection, 0x83D, "guitar chorus mix", mix);
            errorCode = errorCode && CheckFloat(connection, 0x83F, "guitar chorus lfoDelta", (float)lfoDelta);
            errorCode = errorCode && CheckDouble(connection, 0x843, "guitar chorus lfoDepth", lfoDepth);
            errorCode = errorCode && CheckDouble(connection, 0x84B, "guitar chorus width", width);
            errorCode = errorCode && CheckDouble(connection, 0x84D, "guitar chorus bassGain", bassGain);
            errorCode = errorCode && CheckFloat(connection, 0x84F, "guitar chorus coeffHP", (float)coeffHP);
            errorCode = errorCode && CheckFloatArray(connection, 0x841, "guitar chorus LFOFMDelta", Array.ConvertAll<double, float>(lfoFMDelta, delegate(double value){ return (float)value; }));
            errorCode = errorCode && CheckFloatArray(connection, 0x845, "guitar chorus tapsLow", Array.ConvertAll<double, float>(tapsLow, delegate(double value){ return (float)value; }));
            errorCode = errorCode && CheckFloatArray(connection, 0x847, "guitar chorus tapsMid", Array.ConvertAll<double, float>(tapsMid, delegate(double value){ return (float)value; }));
            errorCode = errorCode && CheckFloatArray(connection, 0x849, "guitar chorus tapsHigh", Array.ConvertAll<double, float>(tapsHigh, delegate(double value){ return (float)value; }));

            return errorCode;
        }

        /// <summary>
        ///   Set chorus guitar process on/off.
        /// </summary>
        public bool InState 
        {
            set
            {
                lock (m_lock)
                {
                    inState = value;
                    SendBoolMessage(0x838, inState);
                }
            }
        }
        
        /// <summary>
        ///   Sets chorus mix.
        /// </summary>
        public double Mix
        {
            set
            {
                lock (m_lock)
                {
                    mix = value;
                    SendDoubleMessage(0x83C, mix);
                }
            }
        }

        /// <summary>
        /// Sets chorus LFO delta.
        /// </summary>
        public double LfoDelta
        {
            set
            {
                lock (m_lock)
                {
                    lfoDelta = value;
                    SendFloatMessage(0x83E, (float)lfoDelta);
                }
            }
        }

        /// <summary>
        /// Sets chorus LFO FM delta.
        /// </summary>
        public void SetLfoFMDelta(double[] values)
        {
            lock (m_lock)
            {
                if (values.Length == 3)
                {
                    // The caller's array is kept by reference, so later changes to it alter the
                    // saved state without any push. A null array throws NullReferenceException.
                    lfoFMDelta = values;
                    SendFloatArrayMessage(0x840, Array.ConvertAll<double, float>(lfoFMDelta, delegate(double value){ return (float)value; }));
                }
                else
                {
                    // A wrong length only logs to the console; both the stored value and the
                    // hardware keep the old taps.
                    System.Console.WriteLine("ChorusGuitarProcess.SetLfoFMDelta(): ERROR: Invalid array size");
                }
            }
        }

        
        /// <summary>
        /// Sets chorus LFO depth.
        /// </summary>
        public double LfoDepth
        {
            set
            {
                lock (m_lock)
                {
                    lfoDepth = value;
                    SendDoubleMessage(0x842, lfoDepth);
                }
            }
        }
        
        /// <summary>
        /// Sets chorus LOW taps.
        /// </summary>
        public void SetTapsLow(double[] values)
        {
            lock (m_lock)
            {
                // Exactly five taps; any other length is rejected and leaves the old taps in
                // place.
                if (values.Length == 5)
                {
                    tapsLow = values;
                    SendFloatArrayMessage(0x844, Array.ConvertAll<double, float>(tapsLow, delegate(double value){ return (float)value; }));
                }
                else
                {
                    System.Console.WriteLine("ChorusGuitarProcess.SetTapsLow(): ERROR: Invalid array size");
                }
            }
        }
        
        /// <summary>
        /// Sets chorus MID taps.
        /// </summary>
        public void SetTapsMid(double[] values)
        {
            lock (m_lock)
            {
                if (values.Length == 5)
                {
                    tapsMid = values;
                    SendFloatArrayMessage(0x846, Array.ConvertAll<double, float>(tapsMid, delegate(double value){ return (float)value; }));
                }
                else
                {
                    System.Console.WriteLine("ChorusGuitarProcess.SetTapsMid(): ERROR: Invalid array size");
                }
            }
        }

        /// <summary>
        /// Sets chorus HIGH taps.
        /// </summary>
        public void SetTapsHigh(double[] values)
        {
            lock (m_lock)
            {
                if (values.Length == 5)
                {
                    tapsHigh = values;
                    SendFloatArrayMessage(0x848, Array.ConvertAll<double, float>(tapsHigh, delegate(double value){ return (float)value; }));
                }
                else
                {
                    System.Console.WriteLine("ChorusGuitarProcess.SetTapsHigh(): ERROR: Invalid array size");
                }
            }
        }

        /// <summary>
        /// Sets chorus sound width.
        /// </summary>
        public double Width
        {
            set
            {
                lock (m_lock)
                {
                    width = value;                   
                    // Sent at double precision, unlike the LFO delta and HP coefficient, which are
                    // narrowed to float.
                    SendDoubleMessage(0x84A, width);
                }
            }
        }
        
        /// <summary>
        /// Sets chorus bass gain.
        /// </summary>
        public double BassGain
        {
            set
            {
                lock (m_lock)
                {
                    bassGain = value;
                    SendDoubleMessage(0x84C, bassGain);
                }
            }
        }
        
        /// <summary>
        /// Sets chorus bass filter cut off coeff.
        /// </summary>
        public double CoeffHP
        {
            set
            {
                lock (m_lock)
                {
                    coeffHP = value;
                    SendFloatMessage(0x84E, (float)coeffHP);
                }
            }
        }
    }
}
