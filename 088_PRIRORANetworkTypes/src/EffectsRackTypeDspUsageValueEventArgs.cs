using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    #region Class Declaration

    /*! Class for passing dsp usage detail broken down by effects rack type. 

        @copydetails NetworkTypes::ValueEventArgs
        <h3>Revision History</h3>
        @htmlinclude AvailableEffectsRackBlocksValueEventArgs-revhist.html
    */
    [DataContract]
    [ProtoContract]
    public class EffectsRackTypeDspUsageValueEventArgs : ValueEventArgs
    {
        #region Class Data

        /*! Memoize unused data because it is a frequent occurrence */
        private static readonly TypeDspUsageData s_unusedTypeData = new TypeDspUsageData(0D, 0D, 0, 0, 0, 0, 0, 0, 0);

        /*! Store of dsp usage data per effect rack type */
        [DataMember]
        [ProtoMember(1)]
        private readonly Dictionary<EffectsRackType, TypeDspUsageData> m_typeDspUsageData;

        #endregion

        #region Construction & Initialisation

        /// <summary>
        /// The dictionary is stored by reference, not copied. A null argument makes GetData throw.
        /// </summary>
        public EffectsRackTypeDspUsageValueEventArgs(
            Dictionary<EffectsRackType, TypeDspUsageData> typeDspUsageData)
        {
            m_typeDspUsageData = typeDspUsageData;
        }

        /// <summary>
        /// The chained constructor already assigns a new dictionary. The body then replaces it with
        /// another empty one, so the result is still an empty, non-null dictionary.
        /// </summary>
        public EffectsRackTypeDspUsageValueEventArgs() :
            this(new Dictionary<EffectsRackType, TypeDspUsageData>())
        {
            m_typeDspUsageData = new Dictionary<EffectsRackType, TypeDspUsageData>();
        }

        #endregion

        #region Public Instance Methods

        /*! Get the data for a given fxType returning 0,0,0,0 if none found */
        public TypeDspUsageData GetData(EffectsRackType effectsRackType)
        {
            TypeDspUsageData data;
            // Types not in the map get the shared all-zero record, so callers never see a missing
            // key. Because TypeDspUsageData is a struct, each return is a copy and the shared
            // instance cannot be altered.
            if (!m_typeDspUsageData.TryGetValue(effectsRackType, out data))
            {
                // default to 0's
                data = s_unusedTypeData;
            }

            return data;
        }

        #endregion

        #region Type-level data class

        /*!
            Class for holding DSP Usage data per FX type.

            <h3>Revision History</h3>
            @htmlinclude AvailableEffectsRackBlocksValueEventArgs-revhist.html
        */
        [DataContract]
        [ProtoContract]
        public struct TypeDspUsageData
        {
            /*! The 'DSP Used %' for this type. */
            [DataMember]
            [ProtoMember(1)]
            private readonly double m_percentageDspUsedIncSpare;

            /*! The DSP spare % for this type. */
            [DataMember]
            [ProtoMember(2)]
            private readonly double m_percentageDspBatchSpare;

            /*! The total number of dsp batches allocated to this type. */
            [DataMember]
            [ProtoMember(3)]
            private readonly int m_numDspBatchesAllocated;

            /*! The number of dsp blocks allocated to this fx type including 
            spare batch capacity. */
            [DataMember]
            [ProtoMember(4)]
            private readonly int m_numDspBlocksAllocatedIncSpare;

            /*! The number of dsp blocks allocated to this fx type as part of 
            the spare batch allocation. */
            [DataMember]
            [ProtoMember(5)]
            private readonly int m_numDspBlocksBatchSpare;

            /*! The number of blocks put into use by this fx type. */
            [DataMember]
            [ProtoMember(6)]
            private readonly int m_numInUseBlocks;

            /*! The maximum number of dsp blocks available to this fx type. */
            [DataMember]
            [ProtoMember(7)]
            private readonly int m_maxDspBlocks;

            /*! The maximum number of in use blocks available to this fx type. */
            [DataMember]
            [ProtoMember(8)]
            private readonly int m_maxInUseBlocks;

            /*! The size (in legs) of a block of this fx type. */
            [DataMember]
            [ProtoMember(9)]
            private readonly int m_blockSize;

            public double PercentageDspUsedIncSpare
            {
                get { return m_percentageDspUsedIncSpare; }
            }

            /// <summary>
            /// This share is already included in PercentageDspUsedIncSpare. Subtracting the two
            /// gives the usage without spare.
            /// </summary>
            public double PercentageDspBatchSpare
            {
                get { return m_percentageDspBatchSpare; }
            }

            public int NumDspBatchesAllocated
            {
                get { return m_numDspBatchesAllocated; }
            }

            /// <summary>
            /// By the field comments this count includes NumDspBlocksBatchSpare. The difference
            /// between them is the number of blocks actually taken by slots.
            /// </summary>
            public int NumDspBlocksAllocatedIncSpare
            {
                get { return m_numDspBlocksAllocatedIncSpare; }
            }

            public int NumDspBlocksBatchSpare
            {
                get { return m_numDspBlocksBatchSpare; }
            }

            public int NumInUseBlocks
            {
                get { return m_numInUseBlocks; }
            }

            public int MaxDspBlocks
            {
                get { return m_maxDspBlocks; }
            }

            public int MaxInUseBlocks
            {
                get { return m_maxInUseBlocks; }
            }

            /// <summary>
            /// Measured in legs. This is the unit used by the leg totals in
            /// AvailableEffectsRackBlocksValueEventArgs.
            /// </summary>
            public int BlockSize
            {
                get { return m_blockSize; }
            }

            /// <summary>
            /// The all-zero default in the outer class passes nine arguments in this order.
            /// Reordering the parameters silently changes what that default means.
            /// </summary>
            public TypeDspUsageData(double percentageDspUsedIncSpare,
                                    double percentageDspBatchSpare,
                                    int numDspBatchesAllocated,
                                    int numDspBlocksAllocatedIncSpare,
                                    int numDspBlocksBatchSpare,
                                    int numInUseBlocks,
                                    int maxDspBlocks,
                                    int maxInUseBlocks,
                                    int blockSize)
            {
                m_percentageDspUsedIncSpare = percentageDspUsedIncSpare;
                m_percentageDspBatchSpare = percentageDspBatchSpare;
                m_numDspBatchesAllocated = numDspBatchesAllocated;
                m_numDspBlocksAllocatedIncSpare = numDspBlocksAllocatedIncSpare;
                m_numDspBlocksBatchSpare = numDspBlocksBatchSpare;
                m_numInUseBlocks = numInUseBlocks;
                m_maxDspBlocks = maxDspBlocks;
                m_maxInUseBlocks = maxInUseBlocks;
                m_blockSize = blockSize;
            }
        }

        #endregion
    }

    #endregion
}
