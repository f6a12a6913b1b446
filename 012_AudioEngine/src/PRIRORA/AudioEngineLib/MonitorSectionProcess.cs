/*
 * Keeps a local copy of every monitor-section parameter for the main, stereo, AFL, PFL and alt
 * paths, and mirrors each change to the connections as a numbered message. Each public setter
 * stores its value under m_lock and then sends it through a base-class Send helper with its own
 * message ID. ResendMessages instead packs the whole state into one message, 7600. Check compares
 * the stored copy against a connection, using IDs one above the setter IDs. The slot helpers map a
 * leg to an output slot inside this section's 40-slot block.
 */
using System;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// MONITOR SECTION
    /// </summary>
    public class MonitorSectionProcess : ProcessBlock
    {
        #region NESTED: StereoLegChoice
        /// <summary>
        /// Options for choosing output Leg when monitoring
        /// (used for both Stereo to Main and Alt, as well as
        /// mono switch)
        /// </summary>
        public enum StereoLegChoice
        {
            /// <summary>
            /// The order of these values is what goes out on the wire: the setters cast them, so L
            /// is sent as 0, R as 1 and LR as 2.
            /// </summary>
            L,
            R,
            LR,

            /// <summary>
            /// Placed after the real choices, so its value equals their count, 3.
            /// </summary>
            StereoLegChoiceCount
        }
        #endregion

        #region NESTED: InputSelect
        /// <summary>
        /// PFL / AFL Inputs
        /// </summary>
        public enum InputSelect
        {
            /// <summary>
            /// The input-select setters send (int) of these values: MonIp is 0, AflIp 1, PflIp 2
            /// and NoIp 3. Reordering the list changes the values that are sent.
            /// </summary>
            MonIp,
            AflIp,
            PflIp,
            NoIp,

            /// <summary>
            /// Equals the number of real inputs, 4.
            /// </summary>
            IpCount
        }
        #endregion

        #region Lengths
        /// <summary>
        /// These lengths drive the array sizes, the Init loops, the slot offsets and NumInputs.
        /// Changing one of them moves every slot offset that comes after it.
        /// </summary>
        public const int NumMainElements = 12;
        public const int NumCalibrateElements = 1;
        public const int NumAFLElements = 12;
        public const int NumPFLElements = 2;
        public const int NumAltElements = 2;
        #endregion

        #region Parameters
        #region MAIN
        /// <summary>
        /// Stored exactly as given, with no range check, and starts at 0.
        /// </summary>
        private int m_mainLegCount;
        /// <summary>
        /// The per-leg main arrays are readonly references allocated once. They are indexed 0 to 11
        /// by the setters' input or output argument, and Init resets their contents rather than
        /// reallocating them.
        /// </summary>
        private readonly int[] m_mainRoutes = new int[NumMainElements];
        private readonly float[] m_mainTrims = new float[NumMainElements];
        private InputSelect m_mainInputSelect;
        private readonly int[] m_insertAReturnRoutes = new int[NumMainElements];
        private bool m_insertAIn;
        private bool m_stereoToMain;
        private bool m_altToMain;
        private int m_calibrateRoute;
        private readonly bool[] m_toneToMainEnable = new bool[NumMainElements];
        private readonly bool[] m_toneToMainMute = new bool[NumMainElements];
        private readonly int[] m_insertBReturnRoutes = new int[NumMainElements];
        private bool m_insertBIn;
        /// <summary>
        /// Delay per main output. SetMainOutputDelay stores and sends it unchanged.
        /// </summary>
        private readonly uint[] m_delays = new uint[NumMainElements];
        private readonly float[] m_mainOutputTrims = new float[NumMainElements];
        private readonly float[] m_folddownTrimL = new float[NumMainElements];
        private readonly float[] m_folddownTrimR = new float[NumMainElements];
        public const int MaxOutputDelaySamples = 960;
        #endregion

        #region STEREO
        private bool m_stereoReturnEnable;
        private bool m_invertLeft;
        private bool m_stereoLRReverse;
        private bool m_monoEnable;
        private StereoLegChoice m_monoFrom;
        private StereoLegChoice m_monoTo;
        #endregion

        #region AFL
        private readonly int[] m_aflRoutes = new int[NumAFLElements];
        private readonly float[] m_aflTrims = new float[NumAFLElements];
        #endregion

        #region ALT
        private readonly int[] m_altRoutes = new int[NumAltElements];
        private InputSelect m_altInputSelect;

        private bool m_monoAltEnable;
        private bool m_stereoToAlt;
        #endregion

        #region PFL
        private readonly int[] m_pflRoutes = new int[NumPFLElements];
        private readonly float[] m_pflTrims = new float[NumPFLElements];

        private readonly int[] m_pflMonitorInputRoutes = new int[NumPFLElements];
        private InputSelect m_pflInputSelect;

        private bool m_pflMono;
        private readonly float[] m_pflOutputLevels = new float[NumPFLElements];
        #endregion

        #region ALT
        private readonly float[] m_altOutputTrims = new float[NumAltElements];

        private readonly bool[] m_toneToAltEnable = new bool[NumAltElements];
        private readonly bool[] m_toneToAltMute = new bool[NumAltElements];

        /// <summary>
        /// Sized with a literal 2, but InitAlt fills it with a loop over NumAltElements. It must
        /// therefore stay at least NumAltElements long.
        /// </summary>
        private readonly int[] m_altStereoReturnRoutes = new int[2];
        #endregion
        #endregion

        #region Offsets
        // 12 Insert A sends
        private const int InsertASendOffset = 0;
        // 12 Insert B sends
        private const int InsertBSendOffset = InsertASendOffset + NumMainElements;
        // 12 Main outputs
        private const int MainOutputOffset = InsertBSendOffset + NumMainElements;
        // Alt uses two slots
        private const int AltOutputOffset = MainOutputOffset + NumMainElements;
        // PFL uses two slots
        private const int PflOutputOffset = AltOutputOffset + NumAltElements;
        // Final total slot counter
        private const int TotalSlots = PflOutputOffset + NumPFLElements;
        #endregion

        #region Constructors
        /// <summary>
        /// The monitor section
        /// </summary>
        public MonitorSectionProcess(ISendsToConnections connections, int sectionNum)
            : base(connections, sectionNum)
        {
            // Runs after the base constructor, so every field holds its default before any setter,
            // resend or Check is used. Init only assigns fields; it sends no messages.
            Init();
        }
        #endregion

        #region InitOverride
        /// <summary>
        /// Complete initialization
        /// [Call on startup]
        /// </summary>
        public sealed override void Init()
        {
            // Init is sealed so no derived type can override this virtual call made from the
            // constructor. Each sub-init touches its own set of fields, so their order does not
            // matter.
            InitMain();
            InitStereo();
            InitAfl();
            InitPfl();
            InitAlt();
        }

        private void InitMain()
        {
            m_mainLegCount = 0;
            for (int i = 0; i < NumMainElements; i++)
            {
                // Routes default to FixedRoutes.SILENCE. Trims, delays and folddown trims default
                // to 0.
                m_mainRoutes[i] = FixedRoutes.SILENCE;
                m_mainTrims[i] = 0;
                m_insertAReturnRoutes[i] = FixedRoutes.SILENCE;
                m_toneToMainEnable[i] = false;
                m_toneToMainMute[i] = false;
                m_insertBReturnRoutes[i] = FixedRoutes.SILENCE;
                m_delays[i] = 0;
                m_mainOutputTrims[i] = 0;
            }
            for (int i = 0; i < NumMainElements; i++)
            {
                m_folddownTrimL[i] = 0;
                m_folddownTrimR[i] = 0;
            }
            m_calibrateRoute = FixedRoutes.SILENCE;
            m_mainInputSelect = InputSelect.NoIp;
            m_insertAIn = false;
            m_stereoToMain = false;
            m_altToMain = false;
            m_insertBIn = false;
        }

        private void InitStereo()
        {
            m_stereoReturnEnable = false;
            m_invertLeft = false;
            m_stereoLRReverse = false;
            m_monoEnable = false;
            // Mono from and mono to default to LR, not to L, which is the enum's zero value.
            m_monoFrom = StereoLegChoice.LR;
            m_monoTo = StereoLegChoice.LR;
        }

        private void InitAfl()
        {
            for (int i = 0; i < NumAFLElements; i++)
            {
                m_aflRoutes[i] = FixedRoutes.SILENCE;
                m_aflTrims[i] = 0;
            }
        }

        private void InitPfl()
        {
            for (int i = 0; i < NumPFLElements; i++)
            {
                m_pflRoutes[i] = FixedRoutes.SILENCE;
                m_pflTrims[i] = 0;
                m_pflMonitorInputRoutes[i] = FixedRoutes.SILENCE;
                m_pflOutputLevels[i] = 0;
            }
            m_pflInputSelect = InputSelect.NoIp;
            m_pflMono = false;
        }

        private void InitAlt()
        {
            for (int i = 0; i < NumAltElements; i++)
            {
                // This loop also clears m_altStereoReturnRoutes, which has its own literal size of
                // 2.
                m_altStereoReturnRoutes[i] = FixedRoutes.SILENCE;
                m_altRoutes[i] = FixedRoutes.SILENCE;
                m_toneToAltEnable[i] = false;
                m_toneToAltMute[i] = false;
                m_altOutputTrims[i] = 0;
            }
            m_altInputSelect = InputSelect.NoIp;
            m_monoAltEnable = false;
            m_stereoToAlt = false;
        }
        #endregion

        #region Override Properties
        public override int NumOutputs
        {
            // TotalSlots is 12 + 12 + 12 + 2 + 2 = 40. That gives offsets of 0 for Insert A, 12
            // for Insert B, 24 for main outputs, 36 for Alt and 38 for PFL.
            get { return TotalSlots; }
        }
        #region Offsets Helpers
        // Example Functions to get Offset 
        public int GetInsertASendSlot(int leg)
        {
            // Each helper rejects a leg outside its own path's length before adding offsets. A bad
            // leg therefore can never produce a slot that belongs to another path or to the next
            // section.
            if ((leg < 0) || (leg >= NumMainElements))
                throw new ArgumentOutOfRangeException("leg");

            // The Insert A offset is 0, so the slot is simply the section base plus the leg.
            return GetSectionBaseSlot() + leg;
        }

        public int GetInsertBSendSlot(int leg)
        {
            if ((leg < 0) || (leg >= NumMainElements))
                throw new ArgumentOutOfRangeException("leg");

            // NumMainElements here has the same value as InsertBSendOffset, which is 0 + 12.
            return GetSectionBaseSlot() + NumMainElements + leg;
        }

        public int GetMainOutputSlot(int leg)
        {
            if ((leg < 0) || (leg >= NumMainElements))
                throw new ArgumentOutOfRangeException("leg");

            // Example: main output leg 3 in the section with m_num 1 gives
            // MONITOR_SECTION_START_SLOT + 40 + 24 + 3, which is the start plus 67.
            return GetSectionBaseSlot() + MainOutputOffset + leg;
        }

        // Alt Monitor
        public int GetAltOutputSlot(int leg)
        {
            if ((leg < 0) || (leg >= NumAltElements))
                throw new ArgumentOutOfRangeException("leg");

            // Only legs 0 and 1 are accepted, giving slots 36 and 37 of the block.
            return GetSectionBaseSlot() + AltOutputOffset + leg;
        }
        
        // PFL 
        public int GetPFLOutputSlot(int leg)
        {
            if ((leg < 0) || (leg >= NumPFLElements))
                throw new ArgumentOutOfRangeException("leg");

            // PFL legs 0 and 1 take the last two slots of the block, 38 and 39.
            return GetSectionBaseSlot() + PflOutputOffset + leg;
        }

        private int GetSectionBaseSlot()
        {
            // Sections are laid out back to back in blocks of TotalSlots. For example, m_num 2
            // starts at MONITOR_SECTION_START_SLOT + 80.
            return FixedRoutes.MONITOR_SECTION_START_SLOT + m_num * TotalSlots;
        }
        #endregion
        public override int NumInputs
        {
            get 
            {
                // 12 * 5 + 2 * 4 + 1 + 1 = 70 inputs.
                return NumMainElements * 5 +
                    NumPFLElements * 4 +
                    NumCalibrateElements +
                    1;
            }
        }
        #endregion

        #region FrameworkDesign

        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            // The whole build and send happens under m_lock. No setter can change a field partway
            // through, so the message is a consistent snapshot.
            lock (m_lock)
            {
                // A single message, 7600, carries every parameter. The sequence of Add calls fixes
                // its payload layout, which follows neither the field declarations nor the Check
                // order, so adding or moving an entry changes that layout. Mono from and mono to
                // go in here as uint, while their setters send them through SendIntMessage.
                TxMessage message = TxMessage.Allocate(
                    7600, 1024);
                message.AddInt(Num);
                // mainLegCount
                message.AddInt(m_mainLegCount);
                // mainRoutes
                message.AddIntArray(m_mainRoutes);
                // mainTrims
                message.AddFloatArray(m_mainTrims);
                // m_mainInputSelect
                message.AddInt((int)m_mainInputSelect);
                // insertAReturnRoutes
                message.AddIntArray(m_insertAReturnRoutes);
                // insertAIn
                message.AddBool(m_insertAIn);
                // stereoToMain
                message.AddBool(m_stereoToMain);
                // m_altToMain
                message.AddBool(m_altToMain);
                // calibrateRoute
                message.AddInt(m_calibrateRoute);
                // toneToMainEnable
                message.AddBoolArray(m_toneToMainEnable);
                // toneToMainMute
                message.AddBoolArray(m_toneToMainMute);
                // insertBReturnRoutes
                message.AddIntArray(m_insertBReturnRoutes);
                // insertBIn
                message.AddBool(m_insertBIn);
                // delays
                message.AddUIntArray(m_delays);
                // mainOutputTrims
                message.AddFloatArray(m_mainOutputTrims);
                // folddownTrimL
                message.AddFloatArray(m_folddownTrimL);
                // folddownTrimR
                message.AddFloatArray(m_folddownTrimR);
                // m_aflRoutes
                message.AddIntArray(m_aflRoutes);
                // m_aflTrims
                message.AddFloatArray(m_aflTrims);
                // m_pflRoutes
                message.AddIntArray(m_pflRoutes);
                // m_pflTrims
                message.AddFloatArray(m_pflTrims);
                // m_pflMonitorInputRoute
                message.AddIntArray(m_pflMonitorInputRoutes);
                // m_pflInputSelect
                message.AddInt((int)m_pflInputSelect);
                // m_pflMono
                message.AddBool(m_pflMono);
                // m_pflOutputLevels
                message.AddFloatArray(m_pflOutputLevels);
                // m_altStereoReturnRoutes
                message.AddIntArray(m_altStereoReturnRoutes);
                // STEREO
                // m_stereoReturnEnable
                message.AddBool(m_stereoReturnEnable);
                // m_invertLeft
                message.AddBool(m_invertLeft);
                // m_stereoLRReverse
                message.AddBool(m_stereoLRReverse);
                // m_monoEnable
                message.AddBool(m_monoEnable);
                // m_monoFrom
                message.AddUInt((uint)m_monoFrom);
                // m_monoTo
                message.AddUInt((uint)m_monoTo);
                // Alt
                // m_altRoutes
                message.AddIntArray(m_altRoutes);
                // m_altInputSelect
                message.AddInt((int)m_altInputSelect);
                // m_monoAltEnable
                message.AddBool(m_monoAltEnable);
                // m_stereoToAlt
                message.AddBool(m_stereoToAlt);
                // m_toneToAltEnable
                message.AddBoolArray(m_toneToAltEnable);
                // m_toneToAltMute
                message.AddBoolArray(m_toneToAltMute);
                // m_altOutputTrims
                message.AddFloatArray(m_altOutputTrims);
                
                // Sent to the connectionsForResend argument rather than through the Send helpers
                // that the setters use.
                connectionsForResend.SendMessage(message, false);
            }
        }
        #endregion

        #region Parameter control functions
        #region MAIN
        public void SetMainLegCount(int count)
        {
            // Every setter follows this pattern: store the value under m_lock, then send the
            // stored value with the setter's ID, so a send never interleaves with a resend. No
            // setter checks ranges or skips repeats: setting the same value again sends it again.
            lock (m_lock)
            {
                m_mainLegCount = count;
                // Sent as ID 7684 and checked as 7685 in CheckCommon. Every check ID is its
                // setter's ID plus one.
                SendIntMessage(7684, m_mainLegCount);
            }
        }

        public void SetMainInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                // An input outside 0 to 11 throws IndexOutOfRangeException before the send.
                // Nothing is stored or sent in that case, and the lock statement releases m_lock.
                m_mainRoutes[input] = route;
                SendIntIntMessage(7602, input, m_mainRoutes[input]);
            }
        }

        public void SetMainInputTrim(int input, float gain)
        {
            lock (m_lock)
            {
                m_mainTrims[input] = gain;
                SendIntFloatMessage(7604, input, m_mainTrims[input]);
            }
        }

        /// <summary>
        /// Write-only: the stored value is read back only by ResendMessages and Check.
        /// </summary>
        public InputSelect SetMainInputSelect
        {
            set
            {
                lock (m_lock)
                {
                    m_mainInputSelect = value;
                    // Sent as the enum's integer value, so NoIp goes out as 3.
                    SendIntMessage(7606, (int)m_mainInputSelect);
                }
            }
        }

        public void SetInsertAReturnRoute(int input, int route)
        {
            lock (m_lock)
            {
                m_insertAReturnRoutes[input] = route;
                SendIntIntMessage(7608, input, m_insertAReturnRoutes[input]);
            }
        }

        public bool SetInsertAIn
        {
            set
            {
                lock (m_lock)
                {
                    m_insertAIn = value;
                    SendBoolMessage(7610, m_insertAIn);
                }
            }
        }

        public bool StereoToMainOn
        {
            set
            {
                lock (m_lock)
                {
                    m_stereoToMain = value;
                    SendBoolMessage(7612, m_stereoToMain);
                }
            }
        }

        public bool SetAltToMainOn
        {
            set
            {
                lock (m_lock)
                {
                    m_altToMain = value;
                    SendBoolMessage(7614, m_altToMain);
                }
            }
        }

        public void SetCalibrateSourceRoute(int route)
        {
            lock (m_lock)
            {
                m_calibrateRoute = route;
                // One route for the whole section, not one per leg. It is sent as 7686 and checked
                // as 7687.
                SendIntMessage(7686, m_calibrateRoute);
            }
        }

        public void SetSwitchToneToMain(int input, bool enable)
        {
            lock (m_lock)
            {
                m_toneToMainEnable[input] = enable;
                SendIntBoolMessage(7618, input, m_toneToMainEnable[input]);
            }
        }

        public void SetToneToMainEnable(int input, bool enable)
        {
            lock (m_lock)
            {
                // Stores into m_toneToMainMute. The value is sent as 7620 and checked as 7621
                // under the name "tone to main mute".
                m_toneToMainMute[input] = enable;
                SendIntBoolMessage(7620, input, m_toneToMainMute[input]);
            }
        }

        public void SetInsertBReturnRoute(int input, int route)
        {
            lock (m_lock)
            {
                m_insertBReturnRoutes[input] = route;
                SendIntIntMessage(7622, input, m_insertBReturnRoutes[input]);
            }
        }

        public bool SetInsertBIn
        {
            set 
            {
                lock (m_lock)
                {
                    m_insertBIn = value;
                    SendBoolMessage(7624, m_insertBIn);
                }
            }
        }

        public void SetMainOutputDelay(int output, uint delay)
        {
            lock (m_lock)
            {
                // The delay is sent as a uint paired with the output index.
                m_delays[output] = delay;
                SendIntUIntMessage(7626, output, m_delays[output]);
            }
        }
        
        public void SetMainOutputTrims(float[] gains)
        {
            lock (m_lock)
            {
                for (int i = 0; i < NumMainElements; i++)
                {
                    // Shorter input is padded with 0 and extra elements are ignored. For example,
                    // an 8-element array sets legs 8 to 11 to 0. A null array throws at
                    // gains.Length before anything changes.
                    m_mainOutputTrims[i] = (i < gains.Length) ? gains[i] : 0;
                }
                // Sends the whole 12-element array as one message, unlike the per-index setters.
                SendFloatArrayMessage(7628, m_mainOutputTrims);
            }
        }

        public void SetFolddownTrims(float[] folddownL, float[] folddownR)
        {
            lock (m_lock)
            {
                for (int i = 0; i < NumMainElements; i++)
                {
                    // The L and R arrays are padded independently, so they may differ in length.
                    m_folddownTrimL[i] = (i < folddownL.Length) ? folddownL[i] : 0;
                    m_folddownTrimR[i] = (i < folddownR.Length) ? folddownR[i] : 0;
                }
                SendFloatArrayMessage(7688, m_folddownTrimL);
                // L goes out before R, and both are sent only after all 24 values are stored.
                SendFloatArrayMessage(7690, m_folddownTrimR);
            }
        }
        #endregion
        #region STEREO

        public void SetAltStereoReturnRoute(int input, int route)
        {
            lock (m_lock)
            {
                // Only inputs 0 and 1 exist here. The value is checked as 7649 in CheckAlt.
                m_altStereoReturnRoutes[input] = route;
                SendIntIntMessage(7648, input, m_altStereoReturnRoutes[input]);
            }
        }

        public bool SetAltStereoReturnEnable
        {
            set
            {
                lock (m_lock)
                {
                    m_stereoReturnEnable = value;
                    SendBoolMessage(7650, m_stereoReturnEnable);
                }
            }
        }

        public bool SetStereoInvertLeft
        {
            set
            {
                lock (m_lock)
                {
                    m_invertLeft = value;
                    SendBoolMessage(7652, m_invertLeft);
                }
            }
        }

        public bool SetStereoLRReverse
        {
            set
            {
                lock (m_lock)
                {
                    m_stereoLRReverse = value;
                    SendBoolMessage(7654, m_stereoLRReverse);
                }
            }
        }

        public bool SetStereoMonoEnable
        {
            set
            {
                lock (m_lock)
                {
                    m_monoEnable = value;
                    SendBoolMessage(7656, m_monoEnable);
                }
            }
        }

        public StereoLegChoice SetStereoMonoFrom
        {
            set
            {
                lock (m_lock)
                {
                    m_monoFrom = value;
                    // Sent through SendIntMessage here, although ResendMessages adds the same
                    // value as a uint.
                    SendIntMessage(7658, (int)m_monoFrom);
                }
            }
        }

        public StereoLegChoice SetStereoMonoTo
        {
            set
            {
                lock (m_lock)
                {
                    m_monoTo = value;
                    SendIntMessage(7660, (int)m_monoTo);
                }
            }
        }
        #endregion

        #region AFL
        public void SetAFLInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                // Indexed 0 to 11, like the main inputs.
                m_aflRoutes[input] = route;
                SendIntIntMessage(7630, input, m_aflRoutes[input]);
            }
        }

        public void SetAFLInputTrim(int input, float gain)
        {
            lock (m_lock)
            {
                m_aflTrims[input] = gain;
                SendIntFloatMessage(7632, input, m_aflTrims[input]);
            }
        }
        #endregion

        #region ALT 
        public void SetAltInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                m_altRoutes[input] = route;
                SendIntIntMessage(7662, input, m_altRoutes[input]);
            }
        }
        #endregion

        #region PFL
        public void SetPFLInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                // PFL arrays hold only inputs 0 and 1.
                m_pflRoutes[input] = route;
                SendIntIntMessage(7634, input, m_pflRoutes[input]);
            }
        }

        public void SetPFLInputTrim(int input, float gain)
        {
            lock (m_lock)
            {
                m_pflTrims[input] = gain;
                SendIntFloatMessage(7636, input, m_pflTrims[input]);
            }
        }

        public InputSelect SetPFLInputSelect
        {
            set
            {
                lock (m_lock)
                {
                    m_pflInputSelect = value;
                    SendIntMessage(7640, (int)m_pflInputSelect);
                }
            }
        }

        public void SetPFLMonitorInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                m_pflMonitorInputRoutes[input] = route;
                SendIntIntMessage(7638, input, m_pflMonitorInputRoutes[input]);
            }
        }

        public bool SetPFLMono
        {
            set 
            {
                lock (m_lock)
                {
                    m_pflMono = value;
                    SendBoolMessage(7642, m_pflMono);
                }
            }
        }

        public void SetPFLOutputLevel(int output, float gain)
        {
            lock (m_lock)
            {
                // The output index must be 0 or 1.
                m_pflOutputLevels[output] = gain;
                SendIntFloatMessage(7644, output, m_pflOutputLevels[output]);
            }
        }
        #endregion

        #region ALT
        public InputSelect SetAltInputSelect
        {
            set
            {
                lock (m_lock)
                {
                    m_altInputSelect = value;
                    SendIntMessage(7664, (int)m_altInputSelect);
                }
            }
        }

        public bool SetAltMono
        {
            set 
            {
                lock (m_lock)
                {
                    m_monoAltEnable = value;
                    SendBoolMessage(7666, m_monoAltEnable);
                }
            }
        }

        public bool SetStereoToAlt
        {
            set
            {
                lock (m_lock)
                {
                    m_stereoToAlt = value;
                    SendBoolMessage(7668, m_stereoToAlt);
                }
            }
        }

        public void SetSwitchToneToAlt(int input, bool enable)
        {
            lock (m_lock)
            {
                // Writes m_toneToAltEnable, which is checked as 7673.
                m_toneToAltEnable[input] = enable;
                SendIntBoolMessage(7672, input, m_toneToAltEnable[input]);
            }
        }

        public void SetToneToAltEnable(int input, bool mute)
        {
            lock (m_lock)
            {
                // Stores the mute argument into m_toneToAltMute, sent as 7674.
                m_toneToAltMute[input] = mute;
                SendIntBoolMessage(7674, input, m_toneToAltMute[input]);
            }
        }

        public void SetAltOutputTrims(float[] gains)
        {
            lock (m_lock)
            {
                // The loop always covers two legs and does not look at gains.Length. With a
                // 1-element array, leg 0 is stored and sent, and then gains[1] throws. Any
                // elements past index 1 are ignored.
                for (int i = 0; i < 2; i++)
                {
                    m_altOutputTrims[i] = gains[i];
                    // Sends one message per leg, rather than one array message as
                    // SetMainOutputTrims does.
                    SendIntFloatMessage(7682, i, m_altOutputTrims[i]);
                }
            }
        }
        #endregion
        #endregion
        #region Check Implementation
        public override bool Check(Connection connection)
        {
            // Uses the non-short-circuit &=, so every comparison runs even after one fails. The
            // result is true only when every section passes.
            bool result = CheckCommon(connection);
            result &= CheckAFL(connection);
            result &= CheckPFL(connection);
            result &= CheckStereo(connection);
            result &= CheckAlt(connection);
            return result;
        }

        private bool CheckCommon(Connection connection)
        {
            // Each ID is its setter's ID plus one, for example 7684 to 7685 and 7602 to 7603. The
            // string passed with each comparison names the parameter being checked.
            bool ok = CheckInt(connection, 7685, "monitor section main leg count", m_mainLegCount);
            ok &= CheckIntArray(connection, 7603, "monitor section main input route", m_mainRoutes);
            ok &= CheckFloatArray(connection, 7605, "monitor section main input trim", m_mainTrims);
            ok &= CheckInt(connection, 7607, "monitor section main input select", (int)m_mainInputSelect);
            ok &= CheckIntArray(connection, 7609, "monitor section insert a return route", m_insertAReturnRoutes);
            ok &= CheckBool(connection, 7611, "monitor section insert a in", m_insertAIn);
            ok &= CheckBool(connection, 7613, "monitor section stereo to main", m_stereoToMain);
            ok &= CheckBool(connection, 7615, "monitor section alt to main", m_altToMain);
            ok &= CheckBoolArray(connection, 7619, "monitor section tone to main enable", m_toneToMainEnable);
            ok &= CheckBoolArray(connection, 7621, "monitor section tone to main mute", m_toneToMainMute);
            ok &= CheckIntArray(connection, 7623, "monitor section insert b return route", m_insertBReturnRoutes);
            ok &= CheckBool(connection, 7625, "monitor section insert b in", m_insertBIn);
            // Delays are compared as a uint array, matching the type they are sent with.
            ok &= CheckUIntArray(connection, 7627, "monitor section output delay", m_delays);
            ok &= CheckFloatArray(connection, 7629, "monitor section output trim", m_mainOutputTrims);
            ok &= CheckInt(connection, 7687, "monitor section calibrate route", m_calibrateRoute);
            ok &= CheckFloatArray(connection, 7689, "monitor section folddown trim l", m_folddownTrimL);
            ok &= CheckFloatArray(connection, 7691, "monitor section folddown trim r", m_folddownTrimR);
            return ok;
        }
        private bool CheckStereo(Connection connection)
        {
            bool ok = CheckBool(connection, 7651, "monitor section stereo return enable", m_stereoReturnEnable);
            ok &= CheckBool(connection, 7653, "monitor section stereo invert left", m_invertLeft);
            ok &= CheckBool(connection, 7655, "monitor section stereo lr reverse", m_stereoLRReverse);
            ok &= CheckBool(connection, 7657, "monitor section stereo mono state", m_monoEnable);
            ok &= CheckInt(connection, 7659, "monitor section stereo mono from", (int)m_monoFrom);
            ok &= CheckInt(connection, 7661, "monitor section stereo mono to", (int)m_monoTo);
            return ok;
        }
        
        private bool CheckAFL(Connection connection)
        {
            bool ok = CheckIntArray(connection, 7631, "monitor section afl input route", m_aflRoutes);
            ok &= CheckFloatArray(connection, 7633, "monitor section afl input trim", m_aflTrims);
            return ok;
        }

        private bool CheckPFL(Connection connection)
        {
            bool ok = CheckIntArray(connection, 7635, "monitor section pfl input route", m_pflRoutes);
            ok &= CheckFloatArray(connection, 7637, "monitor section pfl input trim", m_pflTrims);
            ok &= CheckIntArray(connection, 7639, "monitor section pfl monitor input route", m_pflMonitorInputRoutes);
            ok &= CheckInt(connection, 7641, "monitor section pfl input select", (int)m_pflInputSelect);
            ok &= CheckBool(connection, 7643, "monitor section pfl mono", m_pflMono);
            ok &= CheckFloatArray(connection, 7645, "monitor section pfl output level", m_pflOutputLevels);
            return ok;
        }

        private bool CheckAlt(Connection connection)
        {
            bool ok = CheckIntArray(connection, 7663, "monitor section alt monitor input route", m_altRoutes);
            ok &= CheckInt(connection, 7665, "monitor section alt input select", (int)m_altInputSelect);
            ok &= CheckBool(connection, 7667, "monitor section alt mono", m_monoAltEnable);
            ok &= CheckBool(connection, 7669, "monitor section stereo to alt", m_stereoToAlt);
            ok &= CheckBoolArray(connection, 7673, "monitor section tone to alt enable", m_toneToAltEnable);
            ok &= CheckBoolArray(connection, 7675, "monitor section tone to alt mute", m_toneToAltMute);
            ok &= CheckFloatArray(connection, 7683, "monitor section alt output trim", m_altOutputTrims);
            // The alt stereo return routes are set in the STEREO group but checked here, as the
            // last step of CheckAlt.
            ok &= CheckIntArray(connection, 7649, "monitor section alt stereo return", m_altStereoReturnRoutes);
            return ok;
        }
        #endregion
    }
}
