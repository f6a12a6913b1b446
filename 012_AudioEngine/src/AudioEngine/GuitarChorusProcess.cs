using System;


namespace AudioEngine
{
    /// <summary>
    /// Guitar chorus process with LFO, low/mid/high taps, width, bass gain and high-pass coefficient.
    /// </summary>
    public sealed class GuitarChorusProcess : ProcessScope, MenuStream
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
        /// 2106 is the shared route slot for both inputs and 8208 the address base.
        /// </summary>
        public GuitarChorusProcess(ContextDictionary behaviourHandler, int deviceID)
            : base(behaviourHandler, deviceID, 2106, 8208)
        {
            ConnectTeltanex();

        }

        public override void ConnectTeltanex()
        {
            inputRoutes[0] = 0;
            inputRoutes[1] = 0;
            // Unlike the bus compressor, the chorus starts bypassed with every coefficient 0.
            inState = false;
            mix = 0.0;
            lfoDelta = 0.0;
            // Array lengths are fixed, with 3 FM deltas and 5 taps per band; CopyLine writes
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
        /// Saves one block of 2100. The write order is the stored layout and must match the reader;
        /// mix, depth, width and bass gain are written as double and the rest as float.
        /// </summary>
        public override void CopyLine()
        {
            lock (nameHandle)
            {
                PathDesigner writer = PathDesigner.ShowDockingPane(2100, 8192);
                writer.HideXmlFile(SplitTreeNode);
                writer.SelectDevice(containerInstance);
                writer.SelectDevice(inState);
                writer.HideXmlFile(inputRoutes[0]);
                writer.HideXmlFile(inputRoutes[1]);
                writer.CloseMethod(mix);
                writer.IncreaseServer((float)lfoDelta);
                writer.IncreaseServer((float)lfoFMDelta[0]);
                writer.IncreaseServer((float)lfoFMDelta[1]);
                writer.IncreaseServer((float)lfoFMDelta[2]);
                writer.CloseMethod(lfoDepth);
                writer.IncreaseServer((float)tapsLow[0]);
                writer.IncreaseServer((float)tapsLow[1]);
                writer.IncreaseServer((float)tapsLow[2]);
                writer.IncreaseServer((float)tapsLow[3]);
                writer.IncreaseServer((float)tapsLow[4]);
                writer.IncreaseServer((float)tapsMid[0]);
                writer.IncreaseServer((float)tapsMid[1]);
                writer.IncreaseServer((float)tapsMid[2]);
                writer.IncreaseServer((float)tapsMid[3]);
                writer.IncreaseServer((float)tapsMid[4]);
                writer.IncreaseServer((float)tapsHigh[0]);
                writer.IncreaseServer((float)tapsHigh[1]);
                writer.IncreaseServer((float)tapsHigh[2]);
                writer.IncreaseServer((float)tapsHigh[3]);
                writer.IncreaseServer((float)tapsHigh[4]);
                writer.CloseMethod(width);
                writer.CloseMethod(bassGain);
                writer.IncreaseServer((float)coeffHP);
                writer.SearchPackage();
                idInstance.DisconnectBookmark(writer, false);
            }
        }


        /// <summary>
        /// Names are registered at slot + 1 of each setter slot, for example 0x83C for mix
        /// registers at 0x83D. The &amp;&amp; chain stops at the first failure.
        /// </summary>
        public override bool FormatPartition()
        {
            // Both inputs register at 0x83B, which is the route slot 2106 + 1, told apart by route
            // index.
            bool errorCode = EditQueue(0x83B, "guitar chorus inputL", 0, 0, inputRoutes[0]);
            errorCode = errorCode && EditQueue(0x83B, "guitar chorus inputR", 1, 1, inputRoutes[1]);
            errorCode = errorCode && CleanSymbol(0x837, "guitar chorus used", containerInstance);
            errorCode = errorCode && CleanSymbol(0x839, "guitar chorus inState", inState);
            // Double-valued parameters register through UncheckDrive, while float ones use
            // OrderMemory.
            errorCode = errorCode && UncheckDrive(0x83D, "guitar chorus mix", mix);
            errorCode = errorCode && OrderMemory(0x83F, "guitar chorus lfoDelta", (float)lfoDelta);
            errorCode = errorCode && UncheckDrive(0x843, "guitar chorus lfoDepth", lfoDepth);
            errorCode = errorCode && UncheckDrive(0x84B, "guitar chorus width", width);
            errorCode = errorCode && UncheckDrive(0x84D, "guitar chorus bassGain", bassGain);
            errorCode = errorCode && OrderMemory(0x84F, "guitar chorus coeffHP", (float)coeffHP);
            errorCode = errorCode && ChangeForm(0x841, "guitar chorus LFOFMDelta", Array.ConvertAll<double, float>(lfoFMDelta, delegate(double value){ return (float)value; }));
            errorCode = errorCode && ChangeForm(0x845, "guitar chorus tapsLow", Array.ConvertAll<double, float>(tapsLow, delegate(double value){ return (float)value; }));
            errorCode = errorCode && ChangeForm(0x847, "guitar chorus tapsMid", Array.ConvertAll<double, float>(tapsMid, delegate(double value){ return (float)value; }));
            errorCode = errorCode && ChangeForm(0x849, "guitar chorus tapsHigh", Array.ConvertAll<double, float>(tapsHigh, delegate(double value){ return (float)value; }));

            return errorCode;
        }

        /// <summary>
        ///   Set chorus guitar process on/off.
        /// </summary>
        public bool QuoteToolbox 
        {
            set
            {
                lock (nameHandle)
                {
                    inState = value;
                    HideDisk(0x838, inState);
                }
            }
        }
        
        /// <summary>
        ///   Sets chorus mix.
        /// </summary>
        public double AddDirectory
        {
            set
            {
                lock (nameHandle)
                {
                    mix = value;
                    DisconnectDeployment(0x83C, mix);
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
                lock (nameHandle)
                {
                    lfoDelta = value;
                    LoadPath(0x83E, (float)lfoDelta);
                }
            }
        }

        /// <summary>
        /// Sets chorus LFO FM delta.
        /// </summary>
        public void SetLfoFMDelta(double[] values)
        {
            lock (nameHandle)
            {
                if (values.Length == 3)
                {
                    // The caller's array is kept by reference, so later changes to it alter the
                    // saved state without any push. A null array throws NullReferenceException.
                    lfoFMDelta = values;
                    ResolveComponent(0x840, Array.ConvertAll<double, float>(lfoFMDelta, delegate(double value){ return (float)value; }));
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
                lock (nameHandle)
                {
                    lfoDepth = value;
                    DisconnectDeployment(0x842, lfoDepth);
                }
            }
        }
        
        /// <summary>
        /// Sets chorus LOW taps.
        /// </summary>
        public void SetTapsLow(double[] values)
        {
            lock (nameHandle)
            {
                // Exactly five taps; any other length is rejected and leaves the old taps in
                // place.
                if (values.Length == 5)
                {
                    tapsLow = values;
                    ResolveComponent(0x844, Array.ConvertAll<double, float>(tapsLow, delegate(double value){ return (float)value; }));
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
            lock (nameHandle)
            {
                if (values.Length == 5)
                {
                    tapsMid = values;
                    ResolveComponent(0x846, Array.ConvertAll<double, float>(tapsMid, delegate(double value){ return (float)value; }));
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
            lock (nameHandle)
            {
                if (values.Length == 5)
                {
                    tapsHigh = values;
                    ResolveComponent(0x848, Array.ConvertAll<double, float>(tapsHigh, delegate(double value){ return (float)value; }));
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
                lock (nameHandle)
                {
                    width = value;                   
                    // Sent at double precision, unlike the LFO delta and HP coefficient, which are
                    // narrowed to float.
                    DisconnectDeployment(0x84A, width);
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
                lock (nameHandle)
                {
                    bassGain = value;
                    DisconnectDeployment(0x84C, bassGain);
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
                lock (nameHandle)
                {
                    coeffHP = value;
                    LoadPath(0x84E, (float)coeffHP);
                }
            }
        }
    }
}
