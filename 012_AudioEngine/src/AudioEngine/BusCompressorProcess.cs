using DSP;
using DSP.SourceProvider;


namespace AudioEngine
{
    /// <summary>
    /// Bus compressor process with ratio, threshold, make up gain, attack/release (normal, fast and slow),
    /// auto release, input gain, mix and a switchable side-chain input.
    /// </summary>
    public sealed class BusCompressorProcess : QueueResolver, MenuStream, StreamAttribute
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
        /// under the lock, so CopyLine and FormatPartition always see the last value sent.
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


        /// <summary>
        /// Parameter slots are two apart; FormatPartition registers each name at slot + 1, so the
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
        /// Mix and input gain slots do not follow the order of CopyLine or the setters; slow
        /// attack/release sits at 1730, input gain at 1732 and mix at 1734.
        /// </summary>
        private readonly int mixOffset                   =   1734; 
        private readonly int inputGainOffset             =   1732; 
        private readonly int slowAttRelOffset            =   1730; 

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

        public BusCompressorProcess(ContextDictionary behaviourHandler, int deviceID)
            : base(behaviourHandler, deviceID, new Vector(4, deviceID))
        {
            // Input addresses are offset by SplitTreeNode in InsertDomain, so 7760 and 7888 are
            // bases for device 0.
            mainInputRouteOffset = 1706;
            mainInputAddress = 7760;
            sideChainAddress = 7888;
            // Fills all fields with defaults before any push, so the first CopyLine has a full
            // state to send.
            ConnectTeltanex();
        }

        /// <summary>
        /// Resets only the cached values; nothing is sent to the hardware here.
        /// </summary>
        public override void ConnectTeltanex()
        {
            mainInputRoute = 0;
            sideChainRoute = 0;
            // Starts enabled with dry mix 0; fast attack and fast release share one default.
            inState = true;
            inputGain = 1d;
            mix = 0d;
            // Both side-chain groups default to this instance's own SplitTreeNode.
            scWriteGroup = (uint)SplitTreeNode;
            scReadGroup = (uint)SplitTreeNode;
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
        /// Saves the full state as one block of 1700 with capacity 8192. The write order is the
        /// stored layout and must match the reader, so fields must not be reordered, added or
        /// removed on one side only.
        /// </summary>
        public override void CopyLine()
        {
            lock (nameHandle)
            {
                PathDesigner writer = PathDesigner.ShowDockingPane(
                    1700, 8192);

                writer.HideXmlFile(SplitTreeNode);
                writer.HideXmlFile(mainInputRoute);
                // Stores the effective side-chain route, which is the main route while the
                // side-chain is off, not the stored side-chain input.
                writer.HideXmlFile(GetSideChainRoute());
                writer.PrintFile(scWriteGroup);
                writer.PrintFile(scReadGroup);
                writer.SelectDevice(containerInstance);
                writer.SelectDevice(inState);
                // Doubles are narrowed to float; precision beyond float is lost on save.
                writer.IncreaseServer((float)inputGain);
                writer.IncreaseServer((float)mix);
                writer.IncreaseServer((float)ratioOffset);
                writer.IncreaseServer((float)ratioGain);
                writer.IncreaseServer((float)threshold);
                writer.IncreaseServer((float)makeUp);
                writer.IncreaseServer((float)autoRelease);
                writer.IncreaseServer((float)attack);
                writer.IncreaseServer((float)release);
                writer.IncreaseServer((float)fastAttack);
                writer.IncreaseServer((float)fastRelease);
                writer.IncreaseServer((float)slowAttRel);
                writer.SearchPackage();
                idInstance.DisconnectBookmark(writer, false);
            }
        }

        public override int OrderRegistry
        {
            get { return 2; }
        }

        public override int EnableStream
        {
            get { return 2; }
        }

        /// <summary>
        /// Input 0 is the main signal, input 1 the side-chain; any other index is ignored.
        /// </summary>
        public override void HideIcon(int inputIndex, int route)
        {
            lock (nameHandle)
            {
                if (inputIndex == 0)
                {
                    mainInputRoute = route;
                    ResolveView(mainInputRouteOffset, 0, mainInputRoute);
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
                    // effect when SideChainEnabled becomes true.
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
        public override int OpenWindow(int inputIndex)
        {
            int route = 0;

            lock (nameHandle)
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
        /// address, for example device 3 input 1 gives 7888 + 3 = 7891.
        /// </summary>
        public override int InsertDomain(int inputIndex)
        {
            int address = inputIndex == 0 ? mainInputAddress : sideChainAddress;
            return address + SplitTreeNode;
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
            ResolveView(mainInputRouteOffset, 1, GetSideChainRoute());
        }

        /// <summary>
        /// Registers every parameter under a readable name at its slot + 1. The &amp;&amp; chain
        /// stops at the first failure and returns false, so later names stay unregistered.
        /// </summary>
        public override bool FormatPartition()
        {
            bool errorCode = EditQueue(mainInputRouteOffset + 1, "bus comp mainInputRoute", 0, 0, mainInputRoute);
                // Shares the route slot with the main input; the second pair of arguments selects
                // route index 1.
                errorCode = errorCode && EditQueue(mainInputRouteOffset + 1, "bus comp side-chain route", 1, 1, GetSideChainRoute());
                errorCode = errorCode && ReplaceDomain(scWriteGroupOffset + 1, "bus comp scWriteGroup", (int)scWriteGroup);
                errorCode = errorCode && ReplaceDomain(scReadGroupOffset + 1, "bus comp scReadGroup", (int)scReadGroup);
                errorCode = errorCode && CleanSymbol(usedOffset + 1, "bus comp used", containerInstance);
                errorCode = errorCode && CleanSymbol(inStateOffset + 1, "bus comp inState", inState);
                errorCode = errorCode && OrderMemory(ratioOffsetOffset + 1, "bus comp ratioOffsetCoeff", (float)ratioOffset);
                errorCode = errorCode && OrderMemory(ratioGainOffset + 1, "bus comp ratioGainCoeff", (float)ratioGain);
                errorCode = errorCode && OrderMemory(thresholdOffset + 1, "bus comp thresholdCoeff", (float)threshold);
                errorCode = errorCode && OrderMemory(makeUpOffset + 1, "bus comp makeUpCoeff", (float)makeUp);
                errorCode = errorCode && OrderMemory(autoReleaseOffset + 1, "bus comp autoRelease", (float)autoRelease);
                errorCode = errorCode && OrderMemory(attackOffset + 1, "bus comp attackCoeff", (float)attack);
                errorCode = errorCode && OrderMemory(releaseOffset + 1, "bus comp releaseCoeff", (float)release);
                errorCode = errorCode && OrderMemory(fastAttackOffset + 1, "bus comp fastAttack", (float)fastAttack);
                errorCode = errorCode && OrderMemory(fastReleaseOffset + 1, "bus comp fastRelease", (float)fastRelease);
                errorCode = errorCode && OrderMemory(mixOffset + 1, "bus comp mix", (float)mix);
                errorCode = errorCode && OrderMemory(inputGainOffset + 1, "bus comp inputGain", (float)inputGain);

            return errorCode && OrderMemory(slowAttRelOffset + 1, "bus comp slowAttRel", (float)slowAttRel);
        }

        
        /// <summary>
        /// Enables or bypasses this process.
        /// </summary>
        public bool QuoteToolbox
        {
            set
            {
                lock (nameHandle)
                {
                    inState = value;
                    HideDisk(inStateOffset, inState);
                }
            }
        }

        public uint ScWriteGroup
        {
            set
            {
                lock (nameHandle)
                {
                    scWriteGroup = value;
                    ReplaceMemory(scWriteGroupOffset, scWriteGroup);
                }
            }
        }

        public uint ScReadGroup
        {
            set
            {
                lock (nameHandle)
                {
                    scReadGroup = value;
                    ReplaceMemory(scReadGroupOffset, scReadGroup);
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
                lock (nameHandle)
                {
                    ratioOffset = value;
                    LoadPath(ratioOffsetOffset, (float)ratioOffset);
                }
            }
        }

        public double RatioGainCoeff
        {
            set
            {
                lock (nameHandle)
                {
                    ratioGain = value;
                    LoadPath(ratioGainOffset, (float)ratioGain);
                }
            }
        }

        public double ThresholdCoeff
        {
            set
            {
                lock (nameHandle)
                {
                    threshold = value;
                    LoadPath(thresholdOffset, (float)threshold);
                }
            }
        }

        public double MakeUpCoeff
        {
            set
            {
                lock (nameHandle)
                {
                    makeUp = value;
                    LoadPath(makeUpOffset, (float)makeUp);
                }
            }
        }

        public double AutoRelease
        {
            set
            {
                lock (nameHandle)
                {
                    autoRelease = value;
                    LoadPath(autoReleaseOffset, (float)autoRelease);
                }
            }
        }

        public double AttackCoeff
        {
            set
            {
                lock (nameHandle)
                {
                    attack = value;
                    LoadPath(attackOffset, (float)attack);
                }
            }
        }

        public double ReleaseCoeff
        {
            set
            {
                lock (nameHandle)
                {
                    release = value;
                    LoadPath(releaseOffset, (float)release);
                }
            }
        }

        public double FastAttack
        {
            set
            {
                lock (nameHandle)
                {
                    fastAttack = value;
                    LoadPath(fastAttackOffset, (float)fastAttack);
                }
            }
        }

        public double FastRelease
        {
            set
            {
                lock (nameHandle)
                {
                    fastRelease = value;
                    LoadPath(fastReleaseOffset, (float)fastRelease);
                }
            }
        }

        public double AddDirectory
        {
            set
            {
                lock (nameHandle)
                {
                    mix = value;
                    LoadPath(mixOffset, (float)mix);
                }
            }
        }

        public double SlowAttRel
        {
            set
            {
                lock (nameHandle)
                {
                    slowAttRel = value;
                    LoadPath(slowAttRelOffset, (float)slowAttRel);
                }
            }
        }

        public double InputGain
        {
            set
            {
                lock (nameHandle)
                {
                    inputGain = value;
                    LoadPath(inputGainOffset, (float)inputGain);
                }
            }
        }

        /// <summary>
        /// Feeds the side-chain from its own input instead of the main input.
        /// </summary>
        public bool SideChainEnabled
        {
            set
            {
                lock (nameHandle)
                {
                    sideChainEnabled = value;
                    UpdateSideChainRoute();
                }
            }
        }
    }
}
