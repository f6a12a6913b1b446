/*
 * An attribute placed on a reset member that names the compensated gain parameter, the parameter
 * holding the compensation point, and a default null offset. The constructor stores all three in
 * readonly fields and the properties only return them, so the configuration is fixed once the
 * attribute is built. It exposes these values through ISpecifiesGainCompensationConfiguration and
 * ISpecifiesGainCompensationNullOffset.
 */
using System;

using PRIRORA.WelveZo.Annotations;
using PRIRORA.TempestDante.JalveVik.Annotations;

namespace PRIRORA.SB_16_12.Annotations {
    [AttributeUsage(ApplyTo.ParameterOrField)]
    public sealed class GainCompensationResetterAttribute : Attribute, ISpecifiesGainCompensationConfiguration<AnalogueInputParameterId>, ISpecifiesGainCompensationNullOffset {
        private readonly AnalogueInputParameterId m_compensatedGainParameterId;
        private readonly AnalogueInputParameterId m_compensationPointParameterId;
        private readonly float m_defaultNullOffset;

        /// <summary>
        /// defaultNullOffset is 0 when omitted. In AnalogueInputParameterId the mic resetter passes
        /// 10 and the line resetter passes 0 explicitly.
        /// </summary>
        public GainCompensationResetterAttribute(AnalogueInputParameterId compensatedGainParameterId, AnalogueInputParameterId compensationPointParameterId, float defaultNullOffset = 0) {
            m_compensatedGainParameterId = compensatedGainParameterId;
            m_compensationPointParameterId = compensationPointParameterId;
            m_defaultNullOffset = defaultNullOffset;
        }

        public AnalogueInputParameterId CompensatedGainParameterId {
            get {
                return m_compensatedGainParameterId;
            }
        }

        public AnalogueInputParameterId CompensationPointParameterId {
            get {
                return m_compensationPointParameterId;
            }
        }

        public float DefaultNullOffset { 
            get { 
                return m_defaultNullOffset; 
            }
        }

    }
}
