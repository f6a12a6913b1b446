/*
 * Models a dynamics block, section 1 or 2, that holds compressor, de-esser and gate settings on
 * the host side and pushes each change to the DSP as numbered messages. The two concrete
 * subclasses only fix the section number. That number picks the column of the message code table,
 * the meter ids handed to the base class and the base slots for the outputs. Setters go through
 * typed helpers that store the value and send it under m_lock. ResendMessages packs the whole
 * state into one message under that same lock, and Check compares each cached value against the
 * connection.
 */
using System;
using System.Collections.Generic;
using AudioEngine;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Section 1 variant: its message codes come from the first entry of each pair in the code
    /// table, and its output slots come from the DYNAMICS1 slot bases.
    /// </summary>
    public class Dynamics1Process : DynamicsProcess
    {
        /// <summary>
        /// Only forwards to the base constructor with section number 1; all behaviour lives in
        /// DynamicsProcess.
        /// </summary>
        public Dynamics1Process(ISendsToConnections connections, int blockNum)
            : base(connections, blockNum, 1)
        {
        }
    }

    /// <summary>
    /// Section 2 variant: its message codes come from the second entry of each pair in the code
    /// table, and its output slots come from the DYNAMICS2 slot bases.
    /// </summary>
    public class Dynamics2Process : DynamicsProcess
    {
        /// <summary>
        /// Only forwards to the base constructor with section number 2; all behaviour lives in
        /// DynamicsProcess.
        /// </summary>
        public Dynamics2Process(ISendsToConnections connections, int blockNum) 
            : base(connections, blockNum, 2)
        {
        }
    }

    /// <summary>
    /// Abstract base class for both Dynamics blocks ("Dynamics1" and "Dynamics2")
    /// </summary>
    public abstract class DynamicsProcess : MeteredProcessBlock
    {
        #region Helpers to map to Dsp representation

        /// <summary>
        /// Maps the filter type chosen for the comp and gate sidechain filters to the DSP enum. Any
        /// value outside the eight handled cases falls through the switch and yields Unknown rather
        /// than throwing.
        /// </summary>
        public static DynamicsDspFilterType GetCompGateDspFilterType(DynamicsFilterType type)
        {
            switch (type)
            {
                case DynamicsFilterType.LowPass12:
                    return DynamicsDspFilterType.Lp12;

                case DynamicsFilterType.LowPass18:
                    return DynamicsDspFilterType.Lp18;

                case DynamicsFilterType.LowPass24:
                    return DynamicsDspFilterType.Lp24;

                case DynamicsFilterType.HighPass12:
                    return DynamicsDspFilterType.Hp12;

                case DynamicsFilterType.HighPass18:
                    return DynamicsDspFilterType.Hp18;

                case DynamicsFilterType.HighPass24:
                    return DynamicsDspFilterType.Hp24;

                case DynamicsFilterType.BandPass:
                    return DynamicsDspFilterType.Bp;

                case DynamicsFilterType.BandStop:
                    return DynamicsDspFilterType.Bs;
            }

            // Reached for any DynamicsFilterType the switch does not list, so callers get Unknown
            // instead of an exception.
            return DynamicsDspFilterType.Unknown;
        }

        /// <summary>
        /// Maps the same eight filter types as GetCompGateDspFilterType, but onto a different set
        /// of DSP enum members, so the de-esser and the comp/gate must not share a mapping. Values
        /// it does not handle also map to Unknown.
        /// </summary>
        public static DynamicsDspFilterType GetDeEsserDspFilterType(DynamicsFilterType type)
        {
            switch (type)
            {
                case DynamicsFilterType.LowPass12:
                    return DynamicsDspFilterType.LpLr2;

                case DynamicsFilterType.LowPass18:
                    return DynamicsDspFilterType.LpBw3;

                case DynamicsFilterType.LowPass24:
                    return DynamicsDspFilterType.LpLr4;

                case DynamicsFilterType.HighPass12:
                    return DynamicsDspFilterType.HpLr2;

                case DynamicsFilterType.HighPass18:
                    return DynamicsDspFilterType.HpBw3;

                case DynamicsFilterType.HighPass24:
                    return DynamicsDspFilterType.HpLr4;

                case DynamicsFilterType.BandPass:
                    return DynamicsDspFilterType.BpCmpltry;

                case DynamicsFilterType.BandStop:
                    return DynamicsDspFilterType.BsCmpltry;
            }

            // Same fallback as the comp/gate mapping: an unlisted filter type becomes Unknown.
            return DynamicsDspFilterType.Unknown;
        }

        #endregion

        /// <summary>
        /// Input slots: main input and ext key input
        /// </summary>
        public const int MainInputIndex = 0;
        /// <summary>
        /// Position of the external key route in m_inputRoutes; SetInputRoute sends a different
        /// message code for this slot than for the main input.
        /// </summary>
        public const int ExternalKeyInputIndex = 1;

        /// <summary>
        /// Output slots: the effect output of main "Dynamics" block,
        /// plus two key listen busses of the "Comp" and "Gate"
        /// </summary>
        public const int MainOutputIndex = 0;
        /// <summary>
        /// The output indices 0 to 2 are the only values GetOutputSlot resolves to real slots,
        /// which is why NumOutputs is 3.
        /// </summary>
        public const int CompKeyListenOutputIndex = 1;
        public const int GateKeyListenOutputIndex = 2;

        public const int NumBiquadsPerFilter = 2;

        /// <summary>
        /// These values are the positions in the list that GetMeterIds builds, so reordering that
        /// list changes which meter each index reads.
        /// </summary>
        public const int CompGainMeterIndex = 0;
        public const int GateGainMeterIndex = 1;
        public const int GateStatusMeterIndex = 2;

        public const float MinKneeDb = 0.01f;

        public const int UseNullReadWriteGroup = -1;

        /// <summary>
        /// The meter ids must be built by a static method because the base constructor runs before
        /// any instance field, m_sectionNum included, is set.
        /// </summary>
        protected DynamicsProcess(ISendsToConnections connections, int blockNum, int sectionNum) 
            : base(connections, blockNum, GetMeterIds(blockNum, sectionNum))
        {
            // Stored first because ReducePath reads it, and Init below reaches the message helpers
            // through the sections.
            m_sectionNum = sectionNum;

            // The three sections are created before Init, because Init calls into each of them;
            // swapping these lines would give a null reference during construction.
            Comp = new DynamicsProcessCompSection(this);
            DeEsser = new DynamicsProcessDeEsserSection(this);
            Gate = new DynamicsProcessGateSection(this);

            // Init is sealed, so neither subclass can change what runs here while the object is
            // still being constructed.
            Init();
        }

        /// <summary>
        /// Either 1 or 2, as passed by the two subclasses. It picks the code column in ReducePath,
        /// the meter id set and the output slot bases.
        /// </summary>
        private readonly int m_sectionNum;

        private float m_lookaheadDelayMs;
        private bool m_deEsserMode;
        /// <summary>
        /// Two routes, indexed by MainInputIndex and ExternalKeyInputIndex; the length must match
        /// NumInputs.
        /// </summary>
        private readonly int[] m_inputRoutes = new int[2];

        /// <summary>
        /// Each message key maps to a pair of codes: index 0 is used by section 1 and index 1 by
        /// section 2. In every pair the second code is the first plus 100.
        /// </summary>
        private static readonly Dictionary<ClientCollection, int[]> s_messageCodes = new Dictionary<ClientCollection, int[]>() { { ClientCollection.nameToken, new int[]{7000, 7100} }, { ClientCollection.reasonCount, new int[]{7002, 7102} }, { ClientCollection.syncObjectLength, new int[]{7003, 7103} }, { ClientCollection.activeKeywords, new int[]{7004, 7104} }, { ClientCollection.activeNames, new int[]{7005, 7105} }, { ClientCollection.colorEnabled, new int[]{7006, 7106} }, { ClientCollection.reasonInstance, new int[]{7007, 7107} }, { ClientCollection.keywords, new int[]{7008, 7108} }, { ClientCollection.firstId, new int[]{7009, 7109} }, { ClientCollection.parentData, new int[]{7010, 7110} }, { ClientCollection.wrapperCache, new int[]{7011, 7111} }, { ClientCollection.handlerAvailable, new int[]{7012, 7112} }, { ClientCollection.wrapperLength, new int[]{7013, 7113} }, { ClientCollection.optionsCache, new int[]{7014, 7114} }, { ClientCollection.nextKeywords, new int[]{7015, 7115} }, { ClientCollection.nameInstance, new int[]{7016, 7116} }, { ClientCollection.windowCollection, new int[]{7017, 7117} }, { ClientCollection.generatorList, new int[]{7018, 7118} }, { ClientCollection.managerList, new int[]{7019, 7119} }, { ClientCollection.uriInitialized, new int[]{7020, 7120} }, { ClientCollection.activeSyncObject, new int[]{7021, 7121} }, { ClientCollection.lockInitialized, new int[]{7022, 7122} }, { ClientCollection.previousLine, new int[]{7023, 7123} }, { ClientCollection.propStoreInstance, new int[]{7024, 7124} }, { ClientCollection.currentGenerator, new int[]{7025, 7125} }, { ClientCollection.lineLength, new int[]{7026, 7126} }, { ClientCollection.sessionInitialized, new int[]{7027, 7127} }, { ClientCollection.activeOptions, new int[]{7028, 7128} }, { ClientCollection.urlToken, new int[]{7029, 7129} }, { ClientCollection.logAvailable, new int[]{7030, 7130} }, { ClientCollection.colorCache, new int[]{7031, 7131} }, { ClientCollection.firstGenerator, new int[]{7032, 7132} }, { ClientCollection.urlEnabled, new int[]{7033, 7133} }, { ClientCollection.addressPosition, new int[]{7034, 7134} }, { ClientCollection.outputCollection, new int[]{7035, 7135} }, { ClientCollection.syncObject, new int[]{7036, 7136} }, { ClientCollection.containerCache, new int[]{7037, 7137} }, { ClientCollection.previousOutput, new int[]{7038, 7138} }, { ClientCollection.optionsInitialized, new int[]{7039, 7139} }, { ClientCollection.generatorHandle, new int[]{7040, 7140} }, { ClientCollection.categoryHeader, new int[]{7041, 7141} }, { ClientCollection.optionsSet, new int[]{7042, 7142} }, { ClientCollection.uriPosition, new int[]{7043, 7143} }, { ClientCollection.lastValues, new int[]{7044, 7144} }, { ClientCollection.parentAddress, new int[]{7045, 7145} }, { ClientCollection.currentData, new int[]{7046, 7146} }, { ClientCollection.parentGenerator, new int[]{7047, 7147} }, { ClientCollection.uriHandle, new int[]{7048, 7148} }, { ClientCollection.generatorDisposed, new int[]{7049, 7149} }, { ClientCollection.filterPosition, new int[]{7050, 7150} }, { ClientCollection.captionLength, new int[]{7051, 7151} }, { ClientCollection.queryInitialized, new int[]{7052, 7152} }, { ClientCollection.handlerInstance, new int[]{7053, 7153} }, { ClientCollection.fontHeader, new int[]{7054, 7154} }, { ClientCollection.nameAvailable, new int[]{7055, 7155} }, { ClientCollection.currentWindow, new int[]{7056, 7156} }, { ClientCollection.childSession, new int[]{7057, 7157} }, { ClientCollection.versionHandle, new int[]{7058, 7158} }, { ClientCollection.logInstance, new int[]{7059, 7159} }, { ClientCollection.propStoreSet, new int[]{7060, 7160} }, { ClientCollection.pathHandle, new int[]{7061, 7161} }, { ClientCollection.previousFont, new int[]{7062, 7162} }, { ClientCollection.previousNode, new int[]{7063, 7163} }, { ClientCollection.urlID, new int[]{7064, 7164} }, { ClientCollection.firstKeywords, new int[]{7065, 7165} }, { ClientCollection.sessionPosition, new int[]{7066, 7166} }, { ClientCollection.categoryCollection, new int[]{7067, 7167} }, { ClientCollection.namesList, new int[]{7068, 7168} }, { ClientCollection.parentVariable, new int[]{7069, 7169} }, { ClientCollection.rootNames, new int[]{7070, 7170} }, { ClientCollection.currentSession, new int[]{7071, 7171} }, { ClientCollection.activeReason, new int[]{7072, 7172} }, { ClientCollection.versionInitialized, new int[]{7073, 7173} }, { ClientCollection.optionsDisposed, new int[]{7074, 7174} }, { ClientCollection.propStoreHandle, new int[]{7075, 7175} }, { ClientCollection.keywordsAvailable, new int[]{7076, 7176} }, { ClientCollection.childTimer, new int[]{7077, 7177} }, { ClientCollection.rootQuery, new int[]{7078, 7178} }, { ClientCollection.firstName, new int[]{7079, 7179} }, { ClientCollection.currentLog, new int[]{7080, 7180} }, { ClientCollection.keywordsHandle, new int[]{7081, 7181} }, { ClientCollection.namesInstance, new int[]{7082, 7182} }, { ClientCollection.messageLength, new int[]{7083, 7183} }, { ClientCollection.sessionCache, new int[]{7084, 7184} }, { ClientCollection.currentColor, new int[]{7085, 7185} }, { ClientCollection.syncObjectAvailable, new int[]{7086, 7186} }, { ClientCollection.valuesSet, new int[]{7087, 7187} }, { ClientCollection.userDataID, new int[]{7088, 7188} }, { ClientCollection.generatorInitialized, new int[]{7089, 7189} }, { ClientCollection.handlerHeader, new int[]{7090, 7190} }, { ClientCollection.filterEnabled, new int[]{7091, 7191} }, { ClientCollection.pathInitialized, new int[]{7092, 7192} }, { ClientCollection.rootTimer, new int[]{7093, 7193} }, { ClientCollection.valuesPosition, new int[]{7094, 7194} }, { ClientCollection.rootOutput, new int[]{7095, 7195} }, { ClientCollection.nextLock, new int[]{7096, 7196} }, { ClientCollection.previousWrapper, new int[]{7097, 7197} }, };
        /// <summary>
        /// Turns a message key into the wire code for this block's section by indexing the pair
        /// with m_sectionNum - 1. For example, section 2 maps nameToken to the second entry, 7100.
        /// Every send, the resend and each check go through here.
        /// </summary>
        internal int ReducePath(ClientCollection messageId)
        {
            int[] codes;
            if (s_messageCodes.TryGetValue(messageId, out codes))
                return codes[m_sectionNum - 1];
            // An unknown key reaches the assertion call; if execution continues, -1 is returned as
            // the code.
            PriroraAssert.Assert(false, "Failed to find message code");
            return -1;
        }

        /// <summary>
        /// Builds the three meter ids for the base class. Section 1 uses one fixed triple and any
        /// other section number uses the second triple. The list order is taken as meter positions
        /// 0, 1 and 2, matching the meter index constants above.
        /// </summary>
        private static List<MeterID> GetMeterIds(int blockNum, int sectionNum)
        {
            if (sectionNum == 1)
                return new List<MeterID>
                {
                    new MeterID(26, blockNum),
                    new MeterID(28, blockNum),
                    new MeterID(27, blockNum),
                };

            return new List<MeterID>
            {
                new MeterID(29, blockNum),
                new MeterID(31, blockNum),
                new MeterID(30, blockNum),
            };
        }

        #region Message recipients
        /// <summary>
        /// Stores a bool into the caller's backing field and sends it under m_lock, so a concurrent
        /// ResendMessages never sees the new value without it also being sent. The field is written
        /// before the send, so the cache updates even if sending fails afterwards.
        /// </summary>
        internal void UnregisterToolbox(ClientCollection messageId, bool value, out bool field)
        {
            lock (m_lock)
            {
                field = value;

                SendBoolMessage(ReducePath(messageId), field);
            }
        }

        /// <summary>
        /// Unsigned variant of the store-and-send helper: assigns the field and sends it with the
        /// section's code for messageId, both inside m_lock.
        /// </summary>
        internal void QuoteTeltanex(ClientCollection messageId, uint value, out uint field)
        {
            lock (m_lock)
            {
                field = value;
                SendUIntMessage(ReducePath(messageId), field);
            }
        }

        /// <summary>
        /// Int variant of the store-and-send helper. SetInputRoute passes an array element as the
        /// out field, so the route cache and the DSP message change together under m_lock.
        /// </summary>
        internal void Join(ClientCollection messageId, int value, out int field)
        {
            lock (m_lock)
            {
                field = value;
                SendIntMessage(ReducePath(messageId), field);
            }
        }

        /// <summary>
        /// Float variant of the store-and-send helper, used by LookaheadDelayMs. The value is
        /// cached exactly as passed, with no clamping at this level.
        /// </summary>
        internal void SearchQueue(ClientCollection messageId, float value, out float field)
        {
            lock (m_lock)
            {
                field = value;
                SendFloatMessage(ReducePath(messageId), field);
            }
        }

        /// <summary>
        /// Double variant of the store-and-send helper: assigns the field, then sends it as a
        /// double message under the same lock.
        /// </summary>
        internal void ProcessDrive(ClientCollection messageId, double value, out double field)
        {
            lock (m_lock)
            {
                field = value;
                SendDoubleMessage(ReducePath(messageId), field);
            }
        }

        /// <summary>
        /// Generic variant for enums and other convertible value types. The value is cached as T
        /// but sent as an int through Convert.ToInt32, so a value outside the int range throws
        /// before anything is sent, after the field has been assigned.
        /// </summary>
        internal void FreeFile<T>(ClientCollection messageId, T value, out T field) where T : struct, IConvertible
        {
            lock (m_lock)
            {
                field = value;
                SendIntMessage(ReducePath(messageId), Convert.ToInt32(field));
            }
        }
        #endregion // Message recipients

        #region Exposed model attributes

        /// <summary>
        /// Controls the amount of delay for comp (Gate and DeEsser are lower latency)
        /// Internally a float message is sent, other internal functions use this directly
        /// </summary>
        public float LookaheadDelayMs
        {
            // Returns the cached value without asking the DSP; only the setter and Init write the
            // field.
            get { return m_lookaheadDelayMs; }
            // The out argument makes the helper write m_lookaheadDelayMs directly, so the getter
            // reflects the new value as soon as the send has run.
            set { SearchQueue(ClientCollection.colorEnabled, value, out m_lookaheadDelayMs); }
        }

        /// <summary>
        /// Mode DeEsser/Comp+Gate
        /// Internally an Bool message is sent, other internal functions use this directly
        /// </summary>
        public bool DeEsserMode
        {
            // Read straight from the cache, which ResendMessages and Check also use.
            get { return m_deEsserMode; }
            // Goes through the bool store-and-send helper, so the cached mode and the DSP message
            // change under m_lock together.
            set { UnregisterToolbox(ClientCollection.optionsSet, value, out m_deEsserMode); }
        }

        /// <summary>
        /// A whole lot of properties for compressor
        /// </summary>
        public DynamicsProcessCompSection Comp { get; private set; }

        /// <summary>
        /// A whole lot of properties for de-esser
        /// </summary>
        public DynamicsProcessDeEsserSection DeEsser { get; private set; }

        /// <summary>
        /// A whole lot of properties for gate
        /// </summary>
        public DynamicsProcessGateSection Gate { get; private set; }
        #endregion // Exposed model attributes
        
        /// <summary>
        /// Check whether the DSP has all the same things as we expect
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public override bool Check(Connection connection)
        {
            // The results are combined with the non-short-circuit &=, so every field is checked
            // and reported even after an earlier mismatch.
            var res = true;

            const string title = "Dynamics";
            // For section 2 this gives "Dynamics2 ", so the first label below becomes "Dynamics2
            // MainInputRoute".
            var titlenum = title + m_sectionNum + " ";

            // Routes are stored as int but compared as uint, the same cast ResendMessages uses
            // when it sends them.
            res &= CheckUInt(connection, ReducePath(ClientCollection.syncObjectLength), titlenum + "MainInputRoute", (uint)m_inputRoutes[MainInputIndex]);

            res &= CheckUInt(connection, ReducePath(ClientCollection.activeNames), titlenum + "ExtKeyRoute", (uint)m_inputRoutes[ExternalKeyInputIndex]);

            res &= CheckFloat(connection, ReducePath(ClientCollection.reasonInstance), titlenum + "LookaheadDelay", m_lookaheadDelayMs);

            // The section name is appended without a trailing space, so labels come out as, for
            // example, "Dynamics1 CompInState".
            var secondTitle = title + m_sectionNum + " Comp";

            res &= CheckBool(connection, ReducePath(ClientCollection.firstId), secondTitle + "InState", Comp.InState);

            // Definitely good to check for this one in principle!
            res &= CheckBool(connection, ReducePath(ClientCollection.wrapperCache), secondTitle + "UseExtKey", Comp.UseExternalKey);

            res &= CheckInt(connection, ReducePath(ClientCollection.nextKeywords), secondTitle + "ReadGroup", Comp.ReadGroup);
            res &= CheckInt(connection, ReducePath(ClientCollection.wrapperLength), secondTitle + "WriteGroup", Comp.WriteGroup);

            res &= CheckBool(connection, ReducePath(ClientCollection.windowCollection), secondTitle + "MuteSidechain", Comp.MuteSidechain);

            res &= CheckBool(connection, ReducePath(ClientCollection.managerList), secondTitle + "FilterIn", Comp.FilterInState);

            // Valid for Lp, Hp, Bp or Bs
            res &= CheckInt(connection, ReducePath(ClientCollection.activeSyncObject), secondTitle + "FilterType", (int)Comp.DspFilterType);

            res &= CheckFloat(connection, ReducePath(ClientCollection.previousLine), secondTitle + "FilterFreq", Comp.FilterFreqHz);
            res &= CheckFloat(connection, ReducePath(ClientCollection.currentGenerator), secondTitle + "FilterBW", Comp.FilterBandwidthOct);

            res &= CheckInt(connection, ReducePath(ClientCollection.sessionInitialized), secondTitle + "SidechainType", (int)Comp.SidechainType);

            res &= CheckFloat(connection, ReducePath(ClientCollection.urlToken), secondTitle + "Threshold", Comp.ThresholdDb);
            res &= CheckFloat(connection, ReducePath(ClientCollection.colorCache), secondTitle + "Ratio", Comp.Ratio);
            res &= CheckFloat(connection, ReducePath(ClientCollection.urlEnabled), secondTitle + "Knee", Comp.KneeDb);

            res &= CheckFloat(connection, ReducePath(ClientCollection.outputCollection), secondTitle + "Attack", Comp.AttackMs);
            res &= CheckFloat(connection, ReducePath(ClientCollection.containerCache), secondTitle + "Hold", Comp.HoldMs);
            res &= CheckFloat(connection, ReducePath(ClientCollection.optionsInitialized), secondTitle + "Release", Comp.ReleaseMs);
            res &= CheckFloat(connection, ReducePath(ClientCollection.categoryHeader), secondTitle + "MakeUp", Comp.MakeUpGainDb);

            // Checkpoint
            var deesserTitle = title + m_sectionNum + " DeEsser";

            // The de-esser mode comes from the block-level field, not from the DeEsser section,
            // because the block owns that setting.
            res &= CheckBool(connection, ReducePath(ClientCollection.uriPosition), deesserTitle + "Mode", m_deEsserMode);
            res &= CheckBool(connection, ReducePath(ClientCollection.parentAddress), deesserTitle + "UsePeakDetector", DeEsser.UsePeakDetector);
            res &= CheckBool(connection, ReducePath(ClientCollection.parentGenerator), deesserTitle + "Split", DeEsser.Split);

            // Valid for Lp, Hp, Bp or Bs
            res &= CheckInt(connection, ReducePath(ClientCollection.generatorDisposed), deesserTitle + "FilterType", (int)DeEsser.DspFilterType);

            res &= CheckFloat(connection, ReducePath(ClientCollection.captionLength), deesserTitle + "Freq", DeEsser.FreqHz);
            res &= CheckFloat(connection, ReducePath(ClientCollection.handlerInstance), deesserTitle + "BW", DeEsser.BandwidthOct);
            res &= CheckFloat(connection, ReducePath(ClientCollection.nameAvailable), deesserTitle + "AbsoluteThreshold", DeEsser.AbsoluteThresholdDb);
            res &= CheckFloat(connection, ReducePath(ClientCollection.childSession), deesserTitle + "RelativeThreshold", DeEsser.RelativeThresholdDb);
            res &= CheckFloat(connection, ReducePath(ClientCollection.logInstance), deesserTitle + "Ratio", DeEsser.Ratio);

            // Checkpoint
            var gateTitle = title + m_sectionNum + " Gate";

            // The gate checks follow the same pattern as the comp ones, plus Invert, Depth and
            // Hysteresis, which only the gate has.
            res &= CheckBool(connection, ReducePath(ClientCollection.pathHandle), gateTitle + "InState", Gate.InState);
            res &= CheckBool(connection, ReducePath(ClientCollection.previousNode), gateTitle + "UseExtKey", Gate.UseExternalKey);

            res &= CheckInt(connection, ReducePath(ClientCollection.categoryCollection), gateTitle + "ReadGroup", Gate.ReadGroup);
            res &= CheckInt(connection, ReducePath(ClientCollection.firstKeywords), gateTitle + "WriteGroup", Gate.WriteGroup);
            res &= CheckBool(connection, ReducePath(ClientCollection.parentVariable), gateTitle + "MuteSidechain", Gate.MuteSidechain);

            res &= CheckBool(connection, ReducePath(ClientCollection.currentSession), gateTitle + "FilterIn", Gate.FilterInState);
            res &= CheckInt(connection, ReducePath(ClientCollection.versionInitialized), gateTitle + "FilterType", (int)Gate.DspFilterType);
            res &= CheckFloat(connection, ReducePath(ClientCollection.propStoreHandle), gateTitle + "FilterFreq", Gate.FilterFreqHz);
            res &= CheckFloat(connection, ReducePath(ClientCollection.childTimer), gateTitle + "FilterBW", Gate.FilterBandwidthOct);

            res &= CheckBool(connection, ReducePath(ClientCollection.firstName), gateTitle + "UsePeakDetector", Gate.UsePeakDetector);
            res &= CheckBool(connection, ReducePath(ClientCollection.keywordsHandle), gateTitle + "Invert", Gate.Invert);

            res &= CheckFloat(connection, ReducePath(ClientCollection.messageLength), gateTitle + "Threshold", Gate.ThresholdDb);
            res &= CheckFloat(connection, ReducePath(ClientCollection.currentColor), gateTitle + "Ratio", Gate.Ratio);
            res &= CheckFloat(connection, ReducePath(ClientCollection.valuesSet), gateTitle + "Knee", Gate.KneeDb);

            res &= CheckFloat(connection, ReducePath(ClientCollection.generatorInitialized), gateTitle + "Depth", Gate.DepthDb);
            res &= CheckFloat(connection, ReducePath(ClientCollection.filterEnabled), gateTitle + "Attack", Gate.AttackMs);
            res &= CheckFloat(connection, ReducePath(ClientCollection.rootTimer), gateTitle + "Hold", Gate.HoldMs);
            res &= CheckFloat(connection, ReducePath(ClientCollection.rootOutput), gateTitle + "Release", Gate.ReleaseMs);
            res &= CheckFloat(connection, ReducePath(ClientCollection.previousWrapper), gateTitle + "Hysteresis", Gate.HysteresisDb);

            return res;
        }

        #region Route handling
        /// <summary>
        /// Restores defaults without sending anything: both routes become silence, lookahead is
        /// zero and the de-esser mode is off. It then lets each section reset itself. The fields
        /// are written directly, not through the setters, so the DSP only learns these values
        /// through a later ResendMessages.
        /// </summary>
        public sealed override void Init()
        {
            m_inputRoutes[MainInputIndex] = FixedRoutes.SILENCE;
            m_inputRoutes[ExternalKeyInputIndex] = FixedRoutes.SILENCE;

            m_lookaheadDelayMs = 0.0f;
            m_deEsserMode = false;

            // Needs Comp, DeEsser and Gate to be non-null, which the constructor ensures by
            // creating them before calling Init.
            Comp.LoadNetwork();
            DeEsser.DeployCommand();
            Gate.LoadNetwork();
        }

        /// <summary>
        /// Builds one message holding the whole block state and sends it to the given connections
        /// rather than the ones passed at construction. m_lock keeps a setter from changing a field
        /// halfway through the build.
        /// </summary>
        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
            lock (m_lock)
            {
                // The code comes from the nameToken pair for this section, and 256 is passed as
                // the size argument when the message is allocated.
                TxMessage message = TxMessage.Allocate(ReducePath(ClientCollection.nameToken), 256);
                // The values carry no tags, so the order of the Add calls is the message layout.
                // Inserting or reordering a field changes the position of every value after it.
                message.AddUInt((uint)Num);

                message.AddUInt((uint)m_inputRoutes[MainInputIndex]);
                message.AddUInt((uint)m_inputRoutes[ExternalKeyInputIndex]);

                message.AddFloat(m_lookaheadDelayMs);

                // Comp
                message.AddBool(Comp.InState);
                message.AddBool(Comp.UseExternalKey);
                // Here WriteGroup is added before ReadGroup; keep that order if fields are added
                // nearby.
                message.AddInt(Comp.WriteGroup);
                message.AddInt(Comp.ReadGroup);
                message.AddBool(Comp.MuteSidechain);

                message.AddBool(Comp.FilterInState);

                message.AddInt((int)Comp.DspFilterType);

                message.AddFloat(Comp.FilterFreqHz);
                message.AddFloat(Comp.FilterBandwidthOct);
                message.AddInt((int)Comp.SidechainType);

                message.AddFloat(Comp.ThresholdDb);
                message.AddFloat(Comp.Ratio);
                message.AddFloat(Comp.KneeDb);
                message.AddFloat(Comp.AttackMs);
                message.AddFloat(Comp.HoldMs);
                message.AddFloat(Comp.ReleaseMs);
                message.AddFloat(Comp.MakeUpGainDb);

                // DeEsser
                message.AddBool(m_deEsserMode);
                message.AddBool(DeEsser.UsePeakDetector);
                message.AddBool(DeEsser.Split);

                message.AddInt((int)DeEsser.DspFilterType);

                message.AddFloat(DeEsser.FreqHz);
                message.AddFloat(DeEsser.BandwidthOct);
                message.AddFloat(DeEsser.AbsoluteThresholdDb);
                message.AddFloat(DeEsser.RelativeThresholdDb);
                message.AddFloat(DeEsser.Ratio);

                // Gate
                message.AddBool(Gate.InState);
                message.AddBool(Gate.UseExternalKey);
                message.AddInt(Gate.WriteGroup);
                message.AddInt(Gate.ReadGroup);
                message.AddBool(Gate.MuteSidechain);

                message.AddBool(Gate.FilterInState);

                message.AddInt((int)Gate.DspFilterType);

                message.AddFloat(Gate.FilterFreqHz);
                message.AddFloat(Gate.FilterBandwidthOct);


                // Peak detector and invert come after the filter values and before the gain and
                // timing floats.
                message.AddBool(Gate.UsePeakDetector);
                message.AddBool(Gate.Invert);

                message.AddFloat(Gate.ThresholdDb);
                message.AddFloat(Gate.Ratio);
                message.AddFloat(Gate.KneeDb);
                message.AddFloat(Gate.DepthDb);
                message.AddFloat(Gate.AttackMs);
                message.AddFloat(Gate.HoldMs);
                message.AddFloat(Gate.ReleaseMs);
                message.AddFloat(Gate.HysteresisDb);

                // Sent once, inside the lock, after all fields have been appended.
                connectionsForResend.SendMessage(message, false);
            }
        }

        public override int NumInputs
        {
            // Must stay equal to the length of m_inputRoutes, since GetInputRoute indexes that
            // array directly.
            get { return 2; }
        }

        public override int GetInputRoute(int input)
        {
            // No range check: any index other than 0 or 1 throws IndexOutOfRangeException from the
            // array access.
            return m_inputRoutes[input];
        }

        public override void SetInputRoute(int input, int route)
        {
            // Index 0 sends the reasonCount code and any other index sends activeKeywords. The
            // array element is passed as the out field, so an index past 1 fails at the array
            // access and no message is sent.
            Join(input == MainInputIndex ? ClientCollection.reasonCount : ClientCollection.activeKeywords, route, out m_inputRoutes[input]);
        }

        public override int NumOutputs
        {
            // Matches the three output index constants handled in GetOutputSlot.
            get { return 3; }
        }

        /// <summary>
        /// Output slots are a section-specific base plus this block's Num. For example, section 1,
        /// block 3, main output gives DYNAMICS1_START_SLOT + 3. Any section number other than 1
        /// uses the DYNAMICS2 bases.
        /// </summary>
        public override int GetOutputSlot(int output)
        {
            switch (output)
            {
                case MainOutputIndex:
                    if (m_sectionNum == 1)
                        return FixedRoutes.DYNAMICS1_START_SLOT + Num;
                    return FixedRoutes.DYNAMICS2_START_SLOT + Num;

                case CompKeyListenOutputIndex:
                    if (m_sectionNum == 1)
                        return FixedRoutes.DYNAMICS1_COMP_KEY_START_SLOT + Num;
                    return FixedRoutes.DYNAMICS2_COMP_KEY_START_SLOT + Num;

                case GateKeyListenOutputIndex:
                    if (m_sectionNum == 1)
                        return FixedRoutes.DYNAMICS1_GATE_KEY_START_SLOT + Num;
                    return FixedRoutes.DYNAMICS2_GATE_KEY_START_SLOT + Num;
            }

            // An output index outside 0 to 2 yields the silence route instead of throwing, unlike
            // GetInputRoute.
            return FixedRoutes.SILENCE;
        }
        #endregion // Route handling
    }
}
