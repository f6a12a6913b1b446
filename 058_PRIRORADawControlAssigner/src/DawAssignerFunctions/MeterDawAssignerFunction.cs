/*
 * Base for meter functions that receive DAW meter data for one channel's two legs and never send
 * to the DAW. The constructor registers the right-leg, peak-hold and overload messages alongside
 * MetersLeft. It then builds a left and a right slot, taking their indices from the function's
 * regular and their formatting from the subclass. CollatePrepareData turns the two slots into
 * DAW-domain meter sources in group 0, marked as already having ballistics applied, for the
 * surface to read.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;


namespace PRIRORA.DawControl.Assigner.DawAssignerFunctions
{
    public abstract class MeterDawAssignerFunction : DawAssignerFunction
    {
        #region Constructors
        protected MeterDawAssignerFunction (PRIRORA.NetworkTypes.FunctionId functionId, string[] legends)
        :base(functionId, legends, PRIRORA.NetworkTypes.DisplayAs.DisplayAsMeter, DawControlMessage.MetersLeft, sendsToDaw, receivesFromDaw)
        {
            // The extra handlers and both slots are all set up during base construction, handlers
            // first.
            s_legacyMeterMappingMessages.ForEach(AddLegacyMeterMappingHandler);

            // This calls the abstract GetLegMeterSourceFormattingInfo from the constructor.
            // Overrides therefore run before the subclass constructor body and must not rely on
            // any state it sets.
            CreateMeterSlotInfos(out m_leftMeterSlotInfo, out m_rightMeterSlotInfo);
        }
        #endregion

        #region Protected Operators
        /// <summary>
        /// Called with 0 for the left leg and 1 for the right.
        /// </summary>
        protected abstract MeterSourceFormattingInfo GetLegMeterSourceFormattingInfo(int legIndex);
        #endregion

        #region Overrides
        protected override PRIRORA.NetworkTypes.ValueEventArgs GetDefaultValue()
        {
            // Meters use NoValueEventArgs as their default instead of a level value.
            return NoValueEventArgs;
        }
        #endregion

        #region Miscellaneous
        private void CreateMeterSlotInfos(out MeterSlotInfo leftSlotInfo, out MeterSlotInfo rightSlotInfo)
        {
            // Two slots per regular, counted from the regularity's first regular: with a first
            // regular of 0, regular 0 gives slots 0 and 1, regular 2 gives slots 4 and 5.
            int leftSlotIndex = (Regular - Regularity.Min()) * 2;
            int rightSlotIndex = leftSlotIndex + 1;

            leftSlotInfo = new MeterSlotInfo(leftSlotIndex, GetLegMeterSourceFormattingInfo(0));
            rightSlotInfo = new MeterSlotInfo(rightSlotIndex, GetLegMeterSourceFormattingInfo(1));
        }

        protected MeterSlotInfo LeftMeterSlotInfo     { get { return m_leftMeterSlotInfo; } }
        protected MeterSlotInfo RightMeterSlotInfo    { get { return m_rightMeterSlotInfo; } }

        /// <summary>
        /// Pairs a slot index with the formatting for that leg; both are readonly and fixed when
        /// the struct is built.
        /// </summary>
        protected struct MeterSlotInfo
        {
            public MeterSlotInfo(int slotIndex, PRIRORA.NetworkTypes.MeterSourceFormattingInfo formattingInfo)
            {
                m_slotIndex = slotIndex;
                m_formattingInfo = formattingInfo;
            }

            public int SlotIndex { get { return m_slotIndex; } }
            public PRIRORA.NetworkTypes.MeterSourceFormattingInfo FormattingInfo { get { return m_formattingInfo; } }

            private readonly int m_slotIndex;
            private readonly PRIRORA.NetworkTypes.MeterSourceFormattingInfo m_formattingInfo;
        }

        protected override void CollatePrepareData()
        {
            PRIRORA.NetworkTypes.MeterPrepareEventArgs prepareData = PrepareData as PRIRORA.NetworkTypes.MeterPrepareEventArgs;

            if (prepareData == null)
            {
                prepareData = new PRIRORA.NetworkTypes.MeterPrepareEventArgs();
                PrepareData = prepareData;
            }

            prepareData.BallisticsAlreadyApplied = true;
            // A new list each time, so that running this again does not add the sources twice.
            var sourceInfoList = new List<PRIRORA.NetworkTypes.MeterPrepareEventArgs.SourceInfo>();

            // The left source comes first, then the right, each with group meterGroupIndex and
            // entry value 0.
            foreach (MeterSlotInfo meterSlotInfo in new MeterSlotInfo[] { m_leftMeterSlotInfo, m_rightMeterSlotInfo })
            {
                sourceInfoList.Add(
                    new PRIRORA.NetworkTypes.MeterPrepareEventArgs.SourceInfo(
                        new PRIRORA.NetworkTypes.MeterEntry(PRIRORA.NetworkTypes.MeterDomain.Daw,
                            meterGroupIndex, meterSlotInfo.SlotIndex, 0),
                            meterSlotInfo.FormattingInfo));
            }

            prepareData.SourceInfoList = sourceInfoList;
            prepareData.MeterOverloadDisplayMode = MeterOverloadDisplayMode.OverloadDisplay;

            base.CollatePrepareData();
        }

        /// <summary>
        /// These constants go both to the base constructor and to every extra meter message
        /// handler, so all meter messages share one direction.
        /// </summary>
        const bool sendsToDaw = false;
        const bool receivesFromDaw = true;
        const short meterGroupIndex = 0;
        readonly MeterSlotInfo m_leftMeterSlotInfo;
        readonly MeterSlotInfo m_rightMeterSlotInfo;

        #region previous meter mappings
        /// <summary>
        /// The other meter messages of the channel, so the meter follows both legs' levels, peak
        /// holds and overloads.
        /// </summary>
        private static readonly List<DawControlMessage> s_legacyMeterMappingMessages = new List<DawControlMessage>
        {
            DawControlMessage.MetersRight,
            DawControlMessage.MeterPeakHoldLeft,
            DawControlMessage.MeterPeakHoldRight,
            DawControlMessage.MeterOverloadLeft,
            DawControlMessage.MeterOverloadRight
        };

        private void AddLegacyMeterMappingHandler(DawControlMessage dawControlMessage)
        {
            AddAdditionalMessageHandler(dawControlMessage, sendsToDaw, receivesFromDaw);
        }
        #endregion
        #endregion
    }
}
