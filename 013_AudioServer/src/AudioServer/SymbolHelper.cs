/*
 * Builds the list of meter sources for a block's inputs and hands it to the meter prepare data.
 * AttachPlugin rebuilds the list from the block's meter ID list and the given formatting, then
 * calls PrepareAgain. CollatePrepareData later copies the list into the MeterPrepareEventArgs. A
 * lock guards the list because both methods read or write it. Input values are ignored, matching
 * the InputInvalid setting.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;

namespace AudioServer
{
    class SymbolHelper : DisableableAssignerFunction
    {
        /// <summary>
        /// The list of meter sources
        /// </summary>
        private readonly List<MeterPrepareEventArgs.SourceInfo> _sourceInfoList = new List<MeterPrepareEventArgs.SourceInfo>();
        /// <summary>
        /// The index of the meter that is the first input to the block in the MeterIDList
        /// </summary>
        private readonly int _blockInputMeterListOffset;
        /// <summary>
        /// Number of consecutive meter IDs, starting at the offset, that belong to the block's
        /// inputs.
        /// </summary>
        private readonly int _blockInputCount;
        private readonly object _sourceInfoListLock = new object();

        public SymbolHelper(string token, AssignerRegularity feedRegularity, int feedOrder,
            int customOrder, int targetOrder, int blockInputCount)
            : base(token, feedRegularity, feedOrder, customOrder,
                DisplayAs.DisplayAsNothing, null, InputValidity.InputInvalid, OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
            _blockInputMeterListOffset = targetOrder;
            _blockInputCount = blockInputCount;
        }

        #region Overrides

        /// <summary>
        /// Inputs are ignored; this function only produces prepare data.
        /// </summary>
        protected override void Input(ValueEventArgs e) {  }


        #endregion

        #region Public Methods
        public void AttachPlugin(BitmapSettings blockDiagram, IReadOnlyList<FormatComponent> meterSourceFormatting)
        {
            lock (_sourceInfoListLock)
            {
                // The list is cleared first, so a failed or short lookup leaves no sources rather
                // than stale ones.
                _sourceInfoList.Clear();

                var meterIdList = blockDiagram?.UnregisterAssembly?.MeterIDList;
                // Example: offset 4 and count 2 need at least 6 IDs; with 6 IDs indices 4 and 5
                // are used, and with 5 IDs none are added.
                if (meterIdList != null && meterIdList.Count >= _blockInputMeterListOffset + _blockInputCount)
                {
                    for (var i = 0; i < _blockInputCount; ++i)
                    {
                        // Inputs beyond the formatting list are skipped, so two inputs with one
                        // formatting entry add only the first source.
                        if (i < meterSourceFormatting.Count)
                        {
                            var meterId = meterIdList[_blockInputMeterListOffset + i];

                            _sourceInfoList.Add(new MeterPrepareEventArgs.SourceInfo(
                                new MeterEntry((short)meterId.MeterType, meterId.MeterNum, 0), meterSourceFormatting[i].ToMeterSourceFormattingInfo()));
                        }
                    }
                }
            }

            // Called after the lock is released, once the list is complete.
            PrepareAgain();
        }
        #endregion

        #region Protected overrides

        protected override void CollatePrepareData()
        {
            // Prepare data is created on first use and reused afterwards.
            if (PrepareData == null)
            {
                PrepareData = new MeterPrepareEventArgs();
            }

            var metersPrepData = PrepareData as MeterPrepareEventArgs;

            lock(_sourceInfoListLock)
            {
// ReSharper disable once PossibleNullReferenceException
                metersPrepData.SourceInfoList.Clear();
                // The copy is taken under the same lock, so a concurrent AttachPlugin cannot leave
                // a half-built list here.
                metersPrepData.SourceInfoList.AddRange(_sourceInfoList);
            }

            base.CollatePrepareData();
        }

        #endregion
    }
}
