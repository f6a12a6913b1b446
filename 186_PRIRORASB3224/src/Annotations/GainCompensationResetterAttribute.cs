/*
 * Names, for a reset member of AnalogueInputParameterId, the gain parameter to compensate, the
 * compensation-point parameter it works with, and a default null offset. The constructor copies
 * its three arguments into readonly fields, and the getters expose them through the two
 * configuration interfaces the class implements.
 */
using System;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.SB_32_24.Annotations
{
    public sealed class GainCompensationResetterAttribute :
        Attribute, ISpecifiesGainCompensationConfiguration<AnalogueInputParameterId>, ISpecifiesGainCompensationNullOffset
    {
        private readonly AnalogueInputParameterId m_compensatedGainParameterId;
        private readonly AnalogueInputParameterId m_compensationPointParameterId;
        private readonly float m_defaultNullOffset;

        /// <summary>
        /// The two ids are stored as given with no check that they differ or fit together;
        /// defaultNullOffset is 0 unless passed, so the mic resetter supplies 10 and the line
        /// resetter takes 0.
        /// </summary>
        public GainCompensationResetterAttribute(AnalogueInputParameterId compensatedGainParameterId, AnalogueInputParameterId compensationPointParameterId, float defaultNullOffset = 0.0f)
        {
            m_compensatedGainParameterId = compensatedGainParameterId;
            m_compensationPointParameterId = compensationPointParameterId;
            m_defaultNullOffset = defaultNullOffset;
        }

        public AnalogueInputParameterId CompensatedGainParameterId => m_compensatedGainParameterId;
        public AnalogueInputParameterId CompensationPointParameterId => m_compensationPointParameterId;
        public float DefaultNullOffset => m_defaultNullOffset;
    }
}
