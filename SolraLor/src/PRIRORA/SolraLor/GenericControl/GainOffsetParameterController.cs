using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.GenericControl.GenericFunctions;

namespace PRIRORA.SolraLor.GenericControl
{
    /// <summary>
    /// Shows an input's gain offset (dB, e.g. of its pad and high sensitivity), which the device
    /// works out and nobody sets, and hands it through its <see cref="GainOffsetter"/> to the
    /// input's <see cref="AnalogueGainParameterController"/>.
    /// </summary>
    public class GainOffsetParameterController : ParameterController<double>
    {
        public GainOffsetParameterController(FunctionId functionId)
            : base(new GainOffsetFunction(functionId))
        {
        }

        /// <summary>
        /// The offset of the attached parameter, for the gain controller.
        /// </summary>
        public Offsetter GainOffsetter
        {
            get { return ((GainOffsetFunction)GenericFunction).GainOffsetter; }
        }

        /// <summary>
        /// The gain offset last shown, and its changes.
        /// </summary>
        public sealed class Offsetter
        {
            private double m_offset;

            internal Offsetter()
            {
            }

            /// <summary>
            /// The offset (dB); 0 until the parameter shows one.
            /// </summary>
            public double Offset
            {
                get { return m_offset; }
            }

            public event EventHandler OffsetChanged;

            internal void SetOffset(double offset)
            {
                if (offset == m_offset)
                {
                    return;
                }

                m_offset = offset;
                OffsetChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private sealed class GainOffsetFunction : ParameterControlRealGenericFunction<double>
        {
            private static readonly string[] s_legends = { "GOfs", "Gain Offset" };

            private readonly Offsetter m_gainOffsetter = new Offsetter();

            /// <summary>
            /// The range is the -100..+100 dB that the device's gain offset holds.
            /// </summary>
            public GainOffsetFunction(FunctionId functionId)
                : base(0, -100, 100)
            {
                // No storage and no grouping: the offset comes from the device.
                SetFunctions(new KnobGenericAssignerFunction(functionId, DisplayAs.DisplayAsReal, s_legends, this),
                    new NoGenericStorage(this),
                    new NoGenericGrouping(this));
            }

            public Offsetter GainOffsetter
            {
                get { return m_gainOffsetter; }
            }

            /// <summary>
            /// The offset shown is handed to the gain controller; it is never requested on the
            /// parameter, which is read only.
            /// </summary>
            protected override void UpdateHardware()
            {
                m_gainOffsetter.SetOffset(CurrentRealValue.RealValue);
            }
        }
    }
}
