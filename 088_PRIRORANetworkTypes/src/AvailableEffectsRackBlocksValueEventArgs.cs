#region Using Directives

using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using ProtoBuf;

#endregion

namespace PRIRORA.NetworkTypes
{
    #region Class Declaration

    /*! Encapsulation of all data required to convey available effects rack block
        details within the GenericExtra remote control protocol. ValueEventArgs-
        derived classes which may be sent across the RENSAVIA GPNET transport layer must 
        exhibit the following characteristics:</p>
        @code
        [DataContract]
        [ProtoContract]
        @endcode
        @copydetails NetworkTypes::ValueEventArgs
        <h3>Revision History</h3>
        @htmlinclude AvailableEffectsRackBlocksValueEventArgs-revhist.html
    */
    [DataContract]
    [ProtoContract]
    public class AvailableEffectsRackBlocksValueEventArgs : ValueEventArgs
    {
        #region Non-constant Static Data

        #endregion

        #region Constant & Readonly Class Data

        /*!
            Number of available slots which do not require DSP blocks.
        */
        [DataMember]
        [ProtoMember(1)]
        private readonly int m_inUseAvailableSlots;

        /*!
            Number of available slots which require DSP blocks.
        */
        [DataMember]
        [ProtoMember(2)]
        private readonly int m_dspAvailableSlots;

        /*!
            Total number of 'in use' (with no DSP involved) blocks which are available.
        */
        [DataMember]
        [ProtoMember(3)]
        private readonly int m_totalInUseAvailableLegs;

        /*!
            Total number of DSP blocks available.
        */
        [DataMember]
        [ProtoMember(4)]
        private readonly int m_totalDspAvailableLegs;

        /*!
            The amount of DSP available (not including spare).
        */
        [DataMember]
        [ProtoMember(5)]
        private readonly double m_totalAvailableDsp;

        /*!
            List of TypeData structs for each EffectsRackType.
        */
        [DataMember]
        [ProtoMember(6)]
        private readonly List<TypeData> m_typeDataList;

        #endregion

        #region Volatile Class Data

        #endregion

        #region Properties

        /// <summary>
        /// Counts available slots that need no DSP blocks. The constructor stores it as given and
        /// never checks it against the leg totals.
        /// </summary>
        public int InUseAvailableSlots
        {
            get { return m_inUseAvailableSlots; }
        }

        public int DspAvailableSlots
        {
            get { return m_dspAvailableSlots; }
        }
        /// <summary>
        /// Counts "legs", while the slot counts above count slots. The two units are never
        /// converted here, so a slot count can't be compared directly with a leg count.
        /// </summary>
        public int TotalInUseAvailableLegs
        {
            get { return m_totalInUseAvailableLegs; }
        }

        public int TotalDspAvailableLegs
        {
            get { return m_totalDspAvailableLegs; }
        }

        /// <summary>
        /// This is a double, not an integer count. Per the field comment it excludes spare
        /// capacity, so it can be lower than the total for the rack.
        /// </summary>
        public double TotalAvailableDsp
        {
            get { return m_totalAvailableDsp; }
        }
        
        /*! A list of blocks availabilities broken down by EffectsRackType */
        public List<TypeData> TypeDataList
        {
            // Never null after the parameterless constructor, which creates an empty list. The
            // full constructor keeps the caller's reference, so later changes to that list show up
            // here.
            get { return m_typeDataList; }
        }

        #endregion

        #region Construction & Initialisation

        /// <summary>
        /// Every field is readonly and is set only here or by the serializers. An instance keeps
        /// these values for its lifetime, apart from the contents of the list it holds.
        /// </summary>
        public AvailableEffectsRackBlocksValueEventArgs(
            int inUseAvailableSlots,
            int dspAvailableSlots,
            int totalInUseAvailableLegs,
            int totalDspAvailableLegs,
            double totalAvailableDsp,
            List<TypeData> typeDataList)
        {
            m_inUseAvailableSlots = inUseAvailableSlots;
            m_dspAvailableSlots = dspAvailableSlots;
            m_totalInUseAvailableLegs = totalInUseAvailableLegs;
            m_totalDspAvailableLegs = totalDspAvailableLegs;
            m_totalAvailableDsp = totalAvailableDsp;
            m_typeDataList = typeDataList;
        }

        /// <summary>
        /// The serializers use this parameterless form. It creates an empty list so a message that
        /// carries no TypeData entries still reads back as an empty list, not null.
        /// </summary>
        public AvailableEffectsRackBlocksValueEventArgs()
        {
            # region Setup type-level data

            m_typeDataList = new List<TypeData>();

            # endregion
        }

        #endregion

        #region Public Instance Methods

        /// <summary>
        /// A slot of numLegs legs of this type, with or without a format, fits the free slots, the type's
        /// blocks and the legs left (no DSP counted).
        /// </summary>
        public bool EffectInUseIsAvailable(EffectsRackType effectsRackType, int numLegs, bool isFormatted)
        {
            TypeData typeData;
            int numBlocks;
            if (!FindBlocks(effectsRackType, numLegs, out typeData, out numBlocks) ||
                (typeData.FormatConstraint == EffectTypeFormatConstraint.Formatted && !isFormatted) ||
                (typeData.FormatConstraint == EffectTypeFormatConstraint.Unformatted && isFormatted))
            {
                return false;
            }

            return m_inUseAvailableSlots > 0 && numBlocks <= typeData.NumInUseBlocksAvailable &&
                   numLegs <= m_totalInUseAvailableLegs;
        }

        /// <summary>
        /// The blocks beyond the spare ones of the type's DSP batches take new batches, which need a DSP
        /// slot, the type's DSP blocks, the DSP legs and the DSP left.
        /// </summary>
        public bool EffectDspIsAvailable(EffectsRackType effectsRackType, int numLegs)
        {
            TypeData typeData;
            int numBlocks;
            if (!FindBlocks(effectsRackType, numLegs, out typeData, out numBlocks))
            {
                return false;
            }

            var newDspBlocks = numBlocks - typeData.NumDspBatchSpareBlocks;
            if (newDspBlocks <= 0)
            {
                return true;
            }

            var batchSize = Math.Max(1, typeData.DspBatchSize);
            var numBatches = (newDspBlocks + batchSize - 1) / batchSize;
            return m_dspAvailableSlots > 0 && newDspBlocks <= typeData.NumDspBlocksAvailable &&
                   numLegs <= m_totalDspAvailableLegs &&
                   numBatches * batchSize * typeData.BlockDspUsage <= m_totalAvailableDsp;
        }

        /// <summary>
        /// The type's data and the fewest blocks (at least its blocks per slot) that split numLegs evenly
        /// into blocks of its size; false when the type is not listed or no such count exists.
        /// </summary>
        private bool FindBlocks(EffectsRackType effectsRackType, int numLegs, out TypeData typeData, out int numBlocks)
        {
            numBlocks = 0;
            typeData = default(TypeData);
            var index = m_typeDataList == null ? -1 : m_typeDataList.FindIndex(t => t.EffectsRackType == effectsRackType);
            if (index < 0 || numLegs <= 0)
            {
                return false;
            }

            typeData = m_typeDataList[index];

            var maxBlocks = typeData.MaxBlocksPerSlot.HasValue ? Math.Min(typeData.MaxBlocksPerSlot.Value, numLegs) : numLegs;
            for (var blocks = Math.Max(1, typeData.MinBlocksPerSlot); blocks <= maxBlocks; blocks++)
            {
                var legsPerBlock = numLegs / blocks;
                if (numLegs % blocks == 0 && legsPerBlock >= typeData.MinBlockSize && legsPerBlock <= typeData.MaxBlockSize)
                {
                    numBlocks = blocks;
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Type-level data class

        /*!
            Class for holding availability data per FX type.

            <h3>Revision History</h3>
            @htmlinclude AvailableEffectsRackBlocksValueEventArgs-revhist.html
        */

        [DataContract]
        [ProtoContract]
        public struct TypeData
        {

            /*! The FX type these details pertain to */
            [DataMember]
            [ProtoMember(1)]
            private readonly EffectsRackType m_effectsRackType;

            /*! The number of unused in use blocks available for this type */
            [DataMember]
            [ProtoMember(2)]
            private readonly int m_numInUseBlocksAvailable;

            /*! The number of unused dsp blocks available for this type */
            [DataMember]
            [ProtoMember(3)]
            private readonly int m_numDspBlocksAvailable;

            /*! The number of spare dsp blocks left for this type */
            [DataMember]
            [ProtoMember(4)]
            private readonly int m_numDspBatchSpareBlocks;

            /*! The maximum size of a block of this type */
            [DataMember]
            [ProtoMember(5)]
            private readonly int m_maxBlockSize;

            /*! The minimum size of a block of this type */
            [DataMember]
            [ProtoMember(6)]
            private readonly int m_minBlockSize;

            /*! The block size of a dsp batch */
            [DataMember]
            [ProtoMember(7)]
            private readonly int m_dspBatchSize;

            /*! The minmum size of a slot containing this FX type */
            [DataMember]
            [ProtoMember(8)]
            private readonly int m_minBlocksPerSlot;

            /*! 
             * The max size of a slot containing this FX type. Can be null which
             * implies no limit.
             */
            [DataMember]
            [ProtoMember(9)]
            private readonly int? m_maxBlocksPerSlot;

            /*! The percentage DSP usage of each FX block of this type. */
            [DataMember]
            [ProtoMember(10)]
            private readonly double m_blockDspUsage;
            
            /*! The format constraint for this FX type. */
            [DataMember]
            [ProtoMember(11)]
            private readonly EffectTypeFormatConstraint m_formatConstraint;
			
			/*! The whitelist of formats allowed. */
            [DataMember]
            [ProtoMember(12)]
            private readonly HashSet<FormatId> m_formatWhitelist;
            
            /// <summary>
            /// TypeData is a struct, so copies taken from the list are independent values. The
            /// HashSet inside a copy is still shared, because only the reference is copied.
            /// </summary>
            public EffectsRackType EffectsRackType
            {
                get { return m_effectsRackType; }
            }
            
            public int NumInUseBlocksAvailable
            {
                get { return m_numInUseBlocksAvailable; }
            }

            public int NumDspBlocksAvailable
            {
                get { return m_numDspBlocksAvailable; }
            }

            public int NumDspBatchSpareBlocks
            {
                get { return m_numDspBatchSpareBlocks; }
            }

            public int MaxBlockSize
            {
                get { return m_maxBlockSize; }
            }

            public int MinBlockSize
            {
                get { return m_minBlockSize; }
            }
            public int DspBatchSize
            {
                get { return m_dspBatchSize; }
            }

            public int MinBlocksPerSlot
            {
                get { return m_minBlocksPerSlot; }
            }

            /// <summary>
            /// Null means no upper limit on blocks per slot. Callers must test HasValue before
            /// comparing, because a lifted comparison against null is always false.
            /// </summary>
            public int? MaxBlocksPerSlot
            {
                get { return m_maxBlocksPerSlot; }
            }

            /// <summary>
            /// This is a percentage for one block. Four blocks at 2.5 would give 10 percent,
            /// assuming usage adds per block.
            /// </summary>
            public double BlockDspUsage
            {
                get { return m_blockDspUsage; }
            }
            
            public EffectTypeFormatConstraint FormatConstraint
            {
                get { return m_formatConstraint; }
            }
            
            /// <summary>
            /// This may be null. default(TypeData) and the full constructor given null both leave
            /// it unset, and neither one copies the set.
            /// </summary>
            public HashSet<FormatId> FormatWhitelist
            {
                get { return m_formatWhitelist; }
            }
            
            /// <summary>
            /// The parameters come in the order minBlockSize then maxBlockSize, but the fields are
            /// declared max then min. Two adjacent int arguments swapped by mistake still compile.
            /// </summary>
            public TypeData(EffectsRackType effectsRackType,
                            int numInUseBlocksAvailable,
                            int numDspBlocksAvailable,
                            int numDspBatchSpareBlocks,
                            int minBlockSize,
                            int maxBlockSize,
                            int dspBatchSize,
                            int minBlocksPerSlot,
                            int? maxBlocksPerSlot,
                            double blockDspUsage,
                            EffectTypeFormatConstraint formatConstraint,
                            HashSet<FormatId> formatWhitelist)
            {
                m_effectsRackType = effectsRackType;
                m_numInUseBlocksAvailable = numInUseBlocksAvailable;
                m_numDspBlocksAvailable = numDspBlocksAvailable;
                m_numDspBatchSpareBlocks = numDspBatchSpareBlocks;
                m_minBlockSize = minBlockSize;
                m_maxBlockSize = maxBlockSize;
                m_dspBatchSize = dspBatchSize;
                m_minBlocksPerSlot = minBlocksPerSlot;
                m_maxBlocksPerSlot = maxBlocksPerSlot;
                m_blockDspUsage = blockDspUsage;
                m_formatConstraint = formatConstraint;
                m_formatWhitelist = formatWhitelist;
            }
        }


        #endregion
    }

    #endregion
}
