/*
 * Drives a bus compressor with a main route and a selectable side-chain route, writing both
 * through IncreaseNetwork on DSP_BUS_COMP. QuoteServer loads the defaults and IncreaseSelection
 * sends the full state as one message built at 1700. Each write-only setter stores its value under
 * the uriCache lock and writes it to an even address from 1702 to 1734, and InsertDeployment
 * checks each value at the odd address one above. Routes arrive through UpdateOutline and
 * OpenNetwork and leave through GetScOutput, so the side chain follows the main route until it is
 * enabled.
 */
using System.BulkMemory;
using System.DspIO;
using System.Framework;
using System.Framework.Console;
using System.CmdInterp;

namespace AudioEngine
{
    /// <summary>
    /// Implements the Bus Compressor
    /// </summary>
    public sealed class ImageInvoker : ProcessService, ToolboxDesigner, OutlineContext
    {
        #region Constant definition
        /// <summary>
        /// QuoteServer copies these start-up values into the fields; they are sent and checked as
        /// floats.
        /// </summary>
        private const double COMP_OUTPUT_GAIN_DEFAULT = 3.401295e+06;
        private const double COMP_RATIO_DEFAULT = 0.3422;
        private const double COMP_THRESHOLD_DEFAULT = 20.2377;
        private const double COMP_MAKEUP_DEFAULT = 1;
        private const double COMP_ATTACK_DEFAULT = 0.005;
        private const double COMP_RELEASE_DEFAULT = 0.005;
        private const double COMP_AUTO_RELEASE_DEFAULT = 0;
        private const double COMP_FAST_ATTACK_DEFAULT = 0.0005;
        private const double COMP_SLOW_ATT_REL_DEFAULT = 0.00001;
        #endregion

        private bool m_enable;
        private int m_outputRoute;

        private int m_scRoute;
        /// <summary>
        /// This is the base address for route writes; the route check uses 1707, one above it.
        /// </summary>
        private readonly int DSP_BUS_COMP = 1706;
        /// <summary>
        /// These are the port bases for SavePartition: MP_BUS_COMP for query 0 and EP_BUS_COMP for
        /// any other query.
        /// </summary>
        private readonly int MP_BUS_COMP = 7760;
        private readonly int EP_BUS_COMP = 7888;
        /// <summary>
        /// The side-chain write and read groups are sent as uint but checked as int by
        /// InsertDeployment. Values above int.MaxValue wrap to negative in that cast.
        /// </summary>
        private uint m_scWriteGroup;
        private uint m_scReadGroup;
        private double m_inputGain;
        private double m_mix;
        private double m_outputGain;
        private double m_ratio;
        private double m_threshold;
        private double m_makeUp;
        private double m_autoRelease;
        private double m_attack;
        private double m_release;
        private double m_fastAttack;
        private double m_fastRelease;
        private double m_slowAttRel;
        /// <summary>
        /// While false, the side-chain output follows m_outputRoute, and m_scRoute is only stored.
        /// </summary>
        private bool m_scEnable;

        /// <summary>
        /// Calls QuoteServer so every field holds its default before any send or check.
        /// </summary>
        public ImageInvoker(XmlFileFactory dsp, int offsetID)
            : base(dsp, offsetID, new XmlFileContext(4, offsetID))
        {
            QuoteServer();
        }

        public override void QuoteServer()
        {
            m_outputRoute = 0;
            m_scRoute = 0;
            m_enable = true;
            m_inputGain = 1;
            m_mix = 0;
            // Both groups default to this instance's ExtractTeltanex value.
            m_scWriteGroup = (uint)ExtractTeltanex;
            m_scReadGroup = (uint)ExtractTeltanex;

            m_outputGain = COMP_OUTPUT_GAIN_DEFAULT;
            m_ratio = COMP_RATIO_DEFAULT;
            m_threshold = COMP_THRESHOLD_DEFAULT;
            m_makeUp = COMP_MAKEUP_DEFAULT;
            m_autoRelease = COMP_AUTO_RELEASE_DEFAULT;
            m_attack = COMP_ATTACK_DEFAULT;
            m_release = COMP_RELEASE_DEFAULT;
            m_fastAttack = COMP_FAST_ATTACK_DEFAULT;
            m_fastRelease = COMP_FAST_ATTACK_DEFAULT;
            m_slowAttRel = COMP_SLOW_ATT_REL_DEFAULT;
            m_scEnable = false;
        }

        /// <summary>
        /// Sends the effective side-chain source from GetScOutput, not m_scRoute, so a stored but
        /// disabled side-chain route never reaches this message. Fields are appended in a fixed
        /// sequence that defines the message layout, and all gains and timings travel as floats.
        /// </summary>
        public override void IncreaseSelection()
        {
            lock (uriCache)
            {
                PageProvider msgPort = PageProvider.ReplaceDeployment(1700, 8192);
                msgPort.ExtractPackage(ExtractTeltanex);
                msgPort.ExtractPackage(m_outputRoute);            //dspOutputL_ID    
                msgPort.ExtractPackage(GetScOutput());            
                msgPort.ResolveFile(m_scWriteGroup);              //SC Write Group
                msgPort.ResolveFile(m_scReadGroup);               //SC Read Group
                msgPort.DeployAspect(pathCache);                  //BYPASS
                msgPort.DeployAspect(m_enable);                   //ENABLE
                msgPort.SearchMenu((float)m_inputGain);           //INPUT GAIN 
                msgPort.SearchMenu((float)m_mix);                 //MAIN MIX    
                msgPort.SearchMenu((float)m_outputGain);          //OUTPUT GAIN 
                msgPort.SearchMenu((float)m_ratio);               //RATIO       
                msgPort.SearchMenu((float)m_threshold);           //THRESHOLD   
                msgPort.SearchMenu((float)m_makeUp);              //MAKE UP GAIN
                msgPort.SearchMenu((float)m_autoRelease);         //AUTO RELEASE
                msgPort.SearchMenu((float)m_attack);              //ATTACK  
                msgPort.SearchMenu((float)m_release);             //RELEASE 
                msgPort.SearchMenu((float)m_fastAttack);          //FAST ATACK
                msgPort.SearchMenu((float)m_fastRelease);         //FAST RELEASE
                msgPort.SearchMenu((float)m_slowAttRel);          //SlOW ATTACK/RELEASE
                msgPort.CloseEmulator();
                sessionCache.QuoteDeployment(msgPort, false);
            }
        }

        public override int EditAssembly { get { return 2; } }

        public override int DisconnectDomain { get { return 2; } }

        /// <summary>
        /// Query 0 writes the main route to index 0 and, while the side chain is off, repeats it on
        /// index 1. Query 1 stores the side-chain route and writes it only when the side chain is
        /// enabled. For example, with m_scEnable false, UpdateOutline(0, 4) writes 4 to both
        /// indexes, and a later UpdateOutline(1, 7) writes nothing until OpenNetwork is set to
        /// true. Other IDs are ignored.
        /// </summary>
        public override void UpdateOutline(int queryID, int newVal)
        {
            lock (uriCache)
            {
                if (queryID == 0)
                {
                    m_outputRoute = newVal;
                    IncreaseNetwork(DSP_BUS_COMP, 0, m_outputRoute);
                    if (!m_scEnable)
                        UpdateScRoute();
                }
                else if (queryID == 1)
                {
                    m_scRoute = newVal;
                    if (m_scEnable)
                        UpdateScRoute();
                }
            }
        }
        /// <summary>
        /// Returns the stored route, not the effective one, so query 1 gives m_scRoute even while
        /// the side chain is off. Unknown IDs give 0. The value is copied under the lock and
        /// returned after the lock is released.
        /// </summary>
        public override int FreeConfig(int queryID)
        {
            int route = 0;
            lock (uriCache)
            {
                if (queryID == 0)
                    route = m_outputRoute;
                else if (queryID == 1)
                    route = m_scRoute;
            }
            return route;
        }
        /// <summary>
        /// For example, query 1 with ExtractTeltanex 2 gives 7888 + 2 = 7890, and query 0 gives
        /// 7762.
        /// </summary>
        public override int SavePartition(int queryID)
        {
            int portBase = queryID == 0 ? MP_BUS_COMP : EP_BUS_COMP;
            return portBase + ExtractTeltanex;
        }

        public bool ListNetwork
        {
            set
            {
                lock (uriCache)
                {
                    m_enable = value;
                    OrderTextFile(1702, m_enable);
                }
            }
        }
        /// <summary>
        /// The group setters pass the uint unchanged to ProcessProcess at 1708 and 1710.
        /// </summary>
        public uint UpdateMethod
        {
            set
            {
                lock (uriCache)
                {
                    m_scWriteGroup = value;
                    ProcessProcess(1708, m_scWriteGroup);
                }
            }
        }
        public uint ChangeCondition
        {
            set
            {
                lock (uriCache)
                {
                    m_scReadGroup = value;
                    ProcessProcess(1710, m_scReadGroup);
                }
            }
        }
        /// <summary>
        /// Every double setter from here on keeps the double in its field and writes a copy
        /// narrowed to float with CloseTeltanex.
        /// </summary>
        public double GenerateDirectory
        {
            set
            {
                lock (uriCache)
                {
                    m_outputGain = value;
                    CloseTeltanex(1712, (float)m_outputGain);
                }
            }
        }
        public double ListAction
        {
            set
            {
                lock (uriCache)
                {
                    m_ratio = value;
                    CloseTeltanex(1714, (float)m_ratio);
                }
            }
        }
        public double FindStream
        {
            set
            {
                lock (uriCache)
                {
                    m_threshold = value;
                    CloseTeltanex(1716, (float)m_threshold);
                }
            }
        }
        /// <summary>
        /// Input gain and mix sit at 1732 and 1734, after the timing addresses, although they come
        /// first among the levels in the full message.
        /// </summary>
        public double Rebuild
        {
            set
            {
                lock (uriCache)
                {
                    m_inputGain = value;
                    CloseTeltanex(1732, (float)m_inputGain);
                }
            }
        }
        public double RegisterMenu
        {
            set
            {
                lock (uriCache)
                {
                    m_mix = value;
                    CloseTeltanex(1734, (float)m_mix);
                }
            }
        }
        public double ConnectTemplate
        {
            set
            {
                lock (uriCache)
                {
                    m_makeUp = value;
                    CloseTeltanex(1718, (float)m_makeUp);
                }
            }
        }
        public double DisableDockingPane
        {
            set
            {
                lock (uriCache)
                {
                    m_autoRelease = value;
                    CloseTeltanex(1720, (float)m_autoRelease);
                }
            }
        }
        public double DisableConfig
        {
            set
            {
                lock (uriCache)
                {
                    m_attack = value;
                    CloseTeltanex(1722, (float)m_attack);
                }
            }
        }
        public double ListTextFile
        {
            set
            {
                lock (uriCache)
                {
                    m_release = value;
                    CloseTeltanex(1724, (float)m_release);
                }
            }
        }
        public double EditDeployment
        {
            set
            {
                lock (uriCache)
                {
                    m_fastAttack = value;
                    CloseTeltanex(1726, (float)m_fastAttack);
                }
            }
        }
        public double UncheckMenu
        {
            set
            {
                lock (uriCache)
                {
                    m_fastRelease = value;
                    CloseTeltanex(1728, (float)m_fastRelease);
                }
            }
        }
        public double DisconnectRegistry
        {
            set
            {
                lock (uriCache)
                {
                    m_slowAttRel = value;
                    CloseTeltanex(1730, (float)m_slowAttRel);
                }
            }
        }
        /// <summary>
        /// These helpers take no lock themselves; UpdateOutline, OpenNetwork and IncreaseSelection
        /// call them while holding uriCache.
        /// </summary>
        private int GetScOutput() { return m_scEnable ? m_scRoute : m_outputRoute; }
        private void UpdateScRoute() { IncreaseNetwork(DSP_BUS_COMP, 1, GetScOutput()); }
        /// <summary>
        /// Always rewrites index 1, even when the flag is unchanged, so setting it true switches
        /// the written side-chain source from m_outputRoute to m_scRoute at once.
        /// </summary>
        public bool OpenNetwork
        {
            set
            {
                lock (uriCache)
                {
                    m_scEnable = value;
                    UpdateScRoute();
                }
            }
        }


        /// <summary>
        /// Checks the effective side-chain source at index 1 and checks the groups as int. The
        /// chain short-circuits at the first false, so the order of checks, with mix, input gain
        /// and slow attack/release last, decides which checks are skipped.
        /// </summary>
        public override bool InsertDeployment()
        {
            bool result;
            result = SaveImage(1707, "bus comp mainInputRoute", 0, 0, m_outputRoute);
            result = result && SaveImage(1707, "bus comp side-chain route", 1, 1, GetScOutput());
            result = result && CopyPath(1709, "bus comp scWriteGroup", (int)m_scWriteGroup);
            result = result && CopyPath(1711, "bus comp scReadGroup", (int)m_scReadGroup);
            result = result && OpenPackage(1705, "bus comp used", pathCache);
            result = result && OpenPackage(1703, "bus comp inState", m_enable);
            result = result && GenerateMethod(1713, "bus comp ratioOffsetCoeff", (float)m_outputGain);
            result = result && GenerateMethod(1715, "bus comp ratioGainCoeff", (float)m_ratio);
            result = result && GenerateMethod(1717, "bus comp thresholdCoeff", (float)m_threshold);
            result = result && GenerateMethod(1719, "bus comp makeUpCoeff", (float)m_makeUp);
            result = result && GenerateMethod(1721, "bus comp autoRelease", (float)m_autoRelease);
            result = result && GenerateMethod(1723, "bus comp attackCoeff", (float)m_attack);
            result = result && GenerateMethod(1725, "bus comp releaseCoeff", (float)m_release);
            result = result && GenerateMethod(1727, "bus comp fastAttack", (float)m_fastAttack);
            result = result && GenerateMethod(1729, "bus comp fastRelease", (float)m_fastRelease);
            result = result && GenerateMethod(1735, "bus comp mix", (float)m_mix);
            result = result && GenerateMethod(1733, "bus comp inputGain", (float)m_inputGain);
            result = result && GenerateMethod(1731, "bus comp slowAttRel", (float)m_slowAttRel);
            return result;
        }
    }
}
