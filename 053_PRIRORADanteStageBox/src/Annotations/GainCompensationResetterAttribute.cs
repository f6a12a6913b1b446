using PRIRORA.TempestDante.JalveVik;
using PRIRORA.TempestDante.JalveVik.Annotations;

using System;

namespace PRIRORA.DanteStageBox.Annotations
{
    /// <summary>
    /// Provides meta-data, to the stagebox device plugin specification, to facilitate the resetting
    /// of the gain compensated remote trim parameter.
    /// </summary>
    /// <remarks>
    /// If you change the constructor signature on this attribute, then you will need to contact the plugin specification team.
    /// </remarks>
    public sealed class GainCompensationResetterAttribute : Attribute, ISpecifiesGainCompensationConfiguration<AnalogueInputParameterId>, ISpecifiesGainCompensationNullOffset {

        /// <summary>
        /// This attribute influences the range within which the gain compensation <see cref="GainCompensationPoint"/>
        /// control should be placed. Placing this control within a range where it would have no effect is not allowed.
        /// </summary>
        public AnalogueInputParameterId CompensatedGainParameterId => m_compensatedGainParameterId;

        /// <summary>
        /// The parameter for the gain compensation point.
        /// </summary>
        public AnalogueInputParameterId CompensationPointParameterId => m_compensationPointParameterId;

        /// <summary>
        /// This null-offset applies to every compensation scenario. It is 0 when the constructor
        /// argument is left out.
        /// </summary>
        public float DefaultNullOffset => m_defaultNullOffset;

        /// <summary>
        /// Provides the minimum required information by the device plugin specification for the reset action.
        /// </summary>
        /// <param name="compensatedGainParameterId">The parameter for the gain to be compensated.</param>
        /// <param name="compensationPointParameterId">The parameter for the gain compensation point.</param>
        /// <param name="defaultNullOffset">Specifies the null-offset for all compensation scenarios.</param>
        public GainCompensationResetterAttribute(AnalogueInputParameterId compensatedGainParameterId, AnalogueInputParameterId compensationPointParameterId, float defaultNullOffset = 0.0f) {

            // Each argument is stored as given, with no checks. The two ids come back through the
            // interface properties above and the offset through DefaultNullOffset. The plugin
            // specification reads this signature, so changing it affects that consumer too.
            m_compensationPointParameterId = compensationPointParameterId;
            m_compensatedGainParameterId = compensatedGainParameterId;
            m_defaultNullOffset = defaultNullOffset;
        }

        /// <summary>
        /// Readonly fields fix the values at construction. Every property only reads them.
        /// </summary>
        private readonly AnalogueInputParameterId m_compensatedGainParameterId;
        private readonly AnalogueInputParameterId m_compensationPointParameterId;
        private readonly float m_defaultNullOffset;
    }
}
