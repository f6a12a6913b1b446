namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Bus compressor process with ratio, threshold, make up gain, attack/release (normal, fast and slow),
    /// auto release, input gain, mix and a switchable side-chain input.
    /// </summary>
    public sealed class BusCompProcess : MeteredProcessBlock, IInOutProcess, IFormattableProcess
    {
        /// <summary>
        /// Factory default for the ratio offset coefficient; it is sent to the hardware as a float,
        /// so only about seven significant digits survive.
        /// </summary>
        private const double BC_RATIOOFFSET_DEFAULT          =   3.401295e+06;   
        private const double BC_RATIOGAIN_DEFAULT            =   0.3422;
        private const double BC_THRESHOLD_DEFAULT            =   20.2377;          
        private const double BC_GAIN_DEFAULT                 =   1d;
        private const double BC_ATTACK_DEFAULT               =   0.005;           
        private const double BC_RELEASE_DEFAULT              =   0.005;           
        private const double BC_AUTORELEASE_DEFAULT          =   0d;
        private const double BC_FASTATTREL_DEFAULT           =   0.0005;          
        private const double BC_SLOWATTREL_DEFAULT           =   1e-05;

        /// <summary>
        /// Each field below mirrors a hardware parameter. Setters update the field and push it
        /// under the lock, so ResendMessages and Check always see the last value sent.
        /// </summary>
        private bool              inState;
        private int               mainInputRoute;
        private int               sideChainRoute;
        private uint              scWriteGroup;
        private uint              scReadGroup;
        private double            inputGain;
        private double            mix;
        private double            ratioOffset;
        private double            ratioGain;
        private double            threshold;
        private double            makeUp;
        private double            autoRelease;
        private double            attack;
        private double            release;
        private double            fastAttack;
        private double            fastRelease;
        private double            slowAttRel;
        private bool              sideChainEnabled;
        private double            scHpfFreqHz;


        /// <summary>
        /// Parameter slots are two apart; Check reads each value back at slot + 1, so the
        /// block runs 1712 to 1734 even and 1713 to 1735 odd.
        /// </summary>
        private readonly int ratioOffsetOffset           =   1712; 
        private readonly int ratioGainOffset               =   1714; 
        private readonly int thresholdOffset             =   1716; 
        private readonly int makeUpOffset                =   1718; 
        private readonly int autoReleaseOffset           =   1720; 
        private readonly int attackOffset                =   1722; 
        private readonly int releaseOffset               =   1724; 
        private readonly int fastAttackOffset            =   1726; 
        private readonly int fastReleaseOffset           =   1728; 
        /// <summary>
        /// Mix and input gain slots do not follow the order of ResendMessages or the setters; slow
        /// attack/release sits at 1730, input gain at 1732 and mix at 1734.
        /// </summary>
        private readonly int mixOffset                   =   1734; 
        private readonly int inputGainOffset             =   1732; 
        private readonly int slowAttRelOffset            =   1730; 
        /// <summary>
        /// The side-chain high pass frequency takes the command table's next set code after the mix (1736, StoreSerializer.cs), which no other member uses.
        /// </summary>
        private readonly int scHpfFreqOffset             =   1736; 

        private readonly int scWriteGroupOffset     =   1708; 
        private readonly int scReadGroupOffset      =   1710;
        private readonly int inStateOffset          =   1702; 
        private readonly int usedOffset             =   1704; 
        /// <summary>
        /// Set in the constructor rather than inline; route index 0 carries the main input and
        /// index 1 the side-chain source.
        /// </summary>
        private readonly int mainInputRouteOffset;
        private readonly int mainInputAddress;
        private readonly int sideChainAddress;

        public BusCompProcess(ISendsToConnections behaviourHandler, int deviceID)
            : base(behaviourHandler, deviceID, new MeterID(4, deviceID))
        {
            // Output slots are offset by Num in GetOutputSlot; these are the start slots of the
            // outputs and of the side-chain outputs.
            mainInputRouteOffset = 1706;
            mainInputAddress = FixedRoutes.BUS_COMP_START_SLOT;
            sideChainAddress = FixedRoutes.BUS_COMP_SC_START_SLOT;
            // Fills all fields with defaults before any push, so the first ResendMessages has a full
            // state to send.
            Init();
        }

        /// <summary>
        /// Resets only the cached values; nothing is sent to the hardware here.
        /// </summary>
        public override void Init()
        {
            mainInputRoute = 0;
            sideChainRoute = 0;
            // Starts enabled with dry mix 0; fast attack and fast release share one default.
            inState = true;
            inputGain = 1d;
            mix = 0d;
            // Both side-chain groups default to this instance's own Num.
            scWriteGroup = (uint)Num;
            scReadGroup = (uint)Num;
            ratioOffset = BC_RATIOOFFSET_DEFAULT;
            ratioGain = BC_RATIOGAIN_DEFAULT;
            threshold = BC_THRESHOLD_DEFAULT;

            makeUp = BC_GAIN_DEFAULT;
            autoRelease = BC_AUTORELEASE_DEFAULT;
            attack = BC_ATTACK_DEFAULT;
            release = BC_RELEASE_DEFAULT;
            fastAttack = BC_FASTATTREL_DEFAULT;
            fastRelease = BC_FASTATTREL_DEFAULT;
            slowAttRel = BC_SLOWATTREL_DEFAULT;
            sideChainEnabled = false;
        }

        /// <summary>
        /// Resends the full state as one block of 1700 with capacity 8192. The write order is the
        /// layout the DSP reads, so fields must not be reordered, added or removed on one side only.
        /// </summary>
        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                TxMessage writer = TxMessage.Allocate(
                    1700, 8192);

                writer.AddInt(Num);
                writer.AddInt(mainInputRoute);
                // Stores the effective side-chain route, which is the main route while the
                // side-chain is off, not the stored side-chain input.
                writer.AddInt(GetSideChainRoute());
                writer.AddUInt(scWriteGroup);
                writer.AddUInt(scReadGroup);
                writer.AddBool(m_used);
                writer.AddBool(inState);
                // Doubles are narrowed to float; precision beyond float is lost.
                writer.AddFloat((float)inputGain);
                writer.AddFloat((float)mix);
                writer.AddFloat((float)ratioOffset);
                writer.AddFloat((float)ratioGain);
                writer.AddFloat((float)threshold);
                writer.AddFloat((float)makeUp);
                writer.AddFloat((float)autoRelease);
                writer.AddFloat((float)attack);
                writer.AddFloat((float)release);
                writer.AddFloat((float)fastAttack);
                writer.AddFloat((float)fastRelease);
                writer.AddFloat((float)slowAttRel);
                connectionsForResend.SendMessage(writer, false);
            }
        }

        public override int NumInputs
        {
            get { return 2; }
        }

        public override int NumOutputs
        {
            get { return 2; }
        }

        /// <summary>
        /// Input 0 is the main signal, input 1 the side-chain; any other index is ignored.
        /// </summary>
        public override void SetInputRoute(int inputIndex, int route)
        {
            lock (m_lock)
            {
                if (inputIndex == 0)
                {
                    mainInputRoute = route;
                    SendIntIntMessage(mainInputRouteOffset, 0, mainInputRoute);
                    // While the side-chain is off its slot follows the main input, so a main-route
                    // change must also be re-sent to route index 1.
                    if (!sideChainEnabled)
                    {
                        UpdateSideChainRoute();
                    }
                }
                else if (inputIndex == 1)
                {
                    sideChainRoute = route;
                    // With the side-chain off, a new side-chain route is only cached; it takes
                    // effect when UseExternalKey becomes true.
                    if (sideChainEnabled)
                    {
                        UpdateSideChainRoute();
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 for any index other than 0 or 1.
        /// </summary>
        public override int GetInputRoute(int inputIndex)
        {
            int route = 0;

            lock (m_lock)
            {
                if (inputIndex == 0)
                {
                    route = mainInputRoute;
                }
                else if (inputIndex == 1)
                {
                    route = sideChainRoute;
                }
            }

            return route;
        }

        /// <summary>
        /// Reads no locked state, so it takes no lock. Any index other than 0 gets the side-chain
        /// slot.
        /// </summary>
        public override int GetOutputSlot(int inputIndex)
        {
            int address = inputIndex == 0 ? mainInputAddress : sideChainAddress;
            return address + Num;
        }

        /// <summary>
        /// Effective side-chain source: the main input route while the side-chain is disabled.
        /// </summary>
        private int GetSideChainRoute()
        {
            if (!sideChainEnabled)
            {
                return mainInputRoute;
            }
            return sideChainRoute;
        }

        private void UpdateSideChainRoute()
        {
            SendIntIntMessage(mainInputRouteOffset, 1, GetSideChainRoute());
        }

        /// <summary>
        /// Reads every parameter back at its slot + 1. The &amp;&amp; chain stops at the first
        /// failure and returns false, so later values are not checked.
        /// </summary>
        public override bool Check(Connection connection)
        {
            bool errorCode = CheckSIntIntInt(connection, mainInputRouteOffset + 1, "bus comp mainInputRoute", 0, 0, mainInputRoute);
                // Shares the route slot with the main input; the second pair of arguments selects
                // route index 1.
                errorCode = errorCode && CheckSIntIntInt(connection, mainInputRouteOffset + 1, "bus comp side-chain route", 1, 1, GetSideChainRoute());
                errorCode = errorCode && CheckInt(connection, scWriteGroupOffset + 1, "bus comp scWriteGroup", (int)scWriteGroup);
                errorCode = errorCode && CheckInt(connection, scReadGroupOffset + 1, "bus comp scReadGroup", (int)scReadGroup);
                errorCode = errorCode && CheckBool(connection, usedOffset + 1, "bus comp used", m_used);
                errorCode = errorCode && CheckBool(connection, inStateOffset + 1, "bus comp inState", inState);
                errorCode = errorCode && CheckFloat(connection, ratioOffsetOffset + 1, "bus comp ratioOffsetCoeff", (float)ratioOffset);
                errorCode = errorCode && CheckFloat(connection, ratioGainOffset + 1, "bus comp ratioGainCoeff", (float)ratioGain);
                errorCode = errorCode && CheckFloat(connection, thresholdOffset + 1, "bus comp thresholdCoeff", (float)threshold);
                errorCode = errorCode && CheckFloat(connection, makeUpOffset + 1, "bus comp makeUpCoeff", (float)makeUp);
                errorCode = errorCode && CheckFloat(connection, autoReleaseOffset + 1, "bus comp autoRelease", (float)autoRelease);
                errorCode = errorCode && CheckFloat(connection, attackOffset + 1, "bus comp attackCoeff", (float)attack);
                errorCode = errorCode && CheckFloat(connection, releaseOffset + 1, "bus comp releaseCoeff", (float)release);
                errorCode = errorCode && CheckFloat(connection, fastAttackOffset + 1, "bus comp fastAttack", (float)fastAttack);
                errorCode = errorCode && CheckFloat(connection, fastReleaseOffset + 1, "bus comp fastRelease", (float)fastRelease);
                errorCode = errorCode && CheckFloat(connection, mixOffset + 1, "bus comp mix", (float)mix);
                errorCode = errorCode && CheckFloat(connection, inputGainOffset + 1, "bus comp inputGain", (float)inputGain);

            return errorCode && CheckFloat(connection, slowAttRelOffset + 1, "bus comp slowAttRel", (float)slowAttRel);
        }

        
        /// <summary>
        /// Enables or bypasses this process.
        /// </summary>
        public bool InState
        {
            set
            {
                lock (m_lock)
                {
                    inState = value;
                    SendBoolMessage(inStateOffset, inState);
                }
            }
        }

        public uint WriteGroup
        {
            set
            {
                lock (m_lock)
                {
                    scWriteGroup = value;
                    SendUIntMessage(scWriteGroupOffset, scWriteGroup);
                }
            }
        }

        public uint ReadGroup
        {
            set
            {
                lock (m_lock)
                {
                    scReadGroup = value;
                    SendUIntMessage(scReadGroupOffset, scReadGroup);
                }
            }
        }

        /// <summary>
        /// Stored as double but pushed as float.
        /// </summary>
        public double RatioOffsetCoeff
        {
            set
            {
                lock (m_lock)
                {
                    ratioOffset = value;
                    SendFloatMessage(ratioOffsetOffset, (float)ratioOffset);
                }
            }
        }

        public double RatioGainCoeff
        {
            set
            {
                lock (m_lock)
                {
                    ratioGain = value;
                    SendFloatMessage(ratioGainOffset, (float)ratioGain);
                }
            }
        }

        public double ThresholdCoeff
        {
            set
            {
                lock (m_lock)
                {
                    threshold = value;
                    SendFloatMessage(thresholdOffset, (float)threshold);
                }
            }
        }

        public double MakeUpCoeff
        {
            set
            {
                lock (m_lock)
                {
                    makeUp = value;
                    SendFloatMessage(makeUpOffset, (float)makeUp);
                }
            }
        }

        public double AutoRelease
        {
            set
            {
                lock (m_lock)
                {
                    autoRelease = value;
                    SendFloatMessage(autoReleaseOffset, (float)autoRelease);
                }
            }
        }

        public double AttackCoeff
        {
            set
            {
                lock (m_lock)
                {
                    attack = value;
                    SendFloatMessage(attackOffset, (float)attack);
                }
            }
        }

        public double ReleaseCoeff
        {
            set
            {
                lock (m_lock)
                {
                    release = value;
                    SendFloatMessage(releaseOffset, (float)release);
                }
            }
        }

        public double FastAttack
        {
            set
            {
                lock (m_lock)
                {
                    fastAttack = value;
                    SendFloatMessage(fastAttackOffset, (float)fastAttack);
                }
            }
        }

        public double FastRelease
        {
            set
            {
                lock (m_lock)
                {
                    fastRelease = value;
                    SendFloatMessage(fastReleaseOffset, (float)fastRelease);
                }
            }
        }

        public double Mix
        {
            set
            {
                lock (m_lock)
                {
                    mix = value;
                    SendFloatMessage(mixOffset, (float)mix);
                }
            }
        }

        public double SlowAttRel
        {
            set
            {
                lock (m_lock)
                {
                    slowAttRel = value;
                    SendFloatMessage(slowAttRelOffset, (float)slowAttRel);
                }
            }
        }

        public double InputGain
        {
            set
            {
                lock (m_lock)
                {
                    inputGain = value;
                    SendFloatMessage(inputGainOffset, (float)inputGain);
                }
            }
        }

        /// <summary>
        /// Side-chain high pass frequency in Hz, sent as it is.
        /// </summary>
        public double ScHpfFreqHz
        {
            get
            {
                lock (m_lock)
                {
                    return scHpfFreqHz;
                }
            }
            set
            {
                lock (m_lock)
                {
                    scHpfFreqHz = value;
                    SendFloatMessage(scHpfFreqOffset, (float)scHpfFreqHz);
                }
            }
        }

        /// <summary>
        /// Feeds the side-chain from its own input instead of the main input.
        /// </summary>
        public bool UseExternalKey
        {
            set
            {
                lock (m_lock)
                {
                    sideChainEnabled = value;
                    UpdateSideChainRoute();
                }
            }
        }
    }
}
