/*
 * A gain-compensation reset macro whose gain parameter, compensation point parameter and offset
 * are fixed at construction. The three overrides hand them back, so the base class's Fire reads
 * the same objects and offset each time the pulse is fired.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Control
{
    public sealed class DirectResetGainCompensationDeviceParameter : ResetGainCompensationDeviceParameter
    {
        private readonly float m_DefaultOffset;
        private readonly DecibelValueDeviceParameter m_GainParameter;
        private readonly DecibelValueDeviceParameter m_PointParameter;

        /// <summary>
        /// Both parameters must be non-null, as asserted; nullOffset is stored unchanged and
        /// becomes the DefaultOffset subtracted from the gain when the macro fires.
        /// </summary>
        public DirectResetGainCompensationDeviceParameter(ParameterContext context, DecibelValueDeviceParameter gainParameter, DecibelValueDeviceParameter pointParameter, float nullOffset) : base(context)
        {
            PriroraAssert.Assert(gainParameter != null, "gainParameter != null");
            PriroraAssert.Assert(pointParameter != null, "pointParameter != null");
            Name = context.Name;
            m_GainParameter = gainParameter;
            m_PointParameter = pointParameter;
            m_DefaultOffset = nullOffset;
        }

        #region Overrides of ResetGainCompensationDeviceParameter

        protected override float DefaultOffset => m_DefaultOffset;
        protected override DecibelValueDeviceParameter CompensatedGainParameter => m_GainParameter;
        protected override DecibelValueDeviceParameter CompensationPointParameter => m_PointParameter;

        #endregion
    }
}
