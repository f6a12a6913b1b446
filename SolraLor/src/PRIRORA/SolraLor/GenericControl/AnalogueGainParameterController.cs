using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.GenericControl.GenericFunctions;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.GenericControl
{
    /// <summary>
    /// Joins an input's analogue gain (dB) to a gain function. With a gain offsetter attached
    /// (<see cref="AttachGainOffsetter"/>), the function shows the gain with the input's offset (e.g.
    /// of its pad and high sensitivity) added, and a gain set on the function is requested less
    /// the offset; a change of offset shows the gain anew.
    /// </summary>
    public class AnalogueGainParameterController : ParameterController<double>
    {
        public AnalogueGainParameterController(FunctionId functionId, AutoSection autoSection)
            : base(new AnalogueGainFunction(functionId, autoSection))
        {
        }

        public void AttachGainOffsetter(GainOffsetParameterController.Offsetter gainOffsetter)
        {
            PriroraAssert.Assert(gainOffsetter != null);

            ((AnalogueGainFunction)GenericFunction).GainOffsetter = gainOffsetter;
            gainOffsetter.OffsetChanged += OnOffsetChanged;
            ShowParameterValue();
        }

        private void OnOffsetChanged(object sender, EventArgs e)
        {
            ShowParameterValue();
        }

        private void ShowParameterValue()
        {
            var parameter = Parameter as Parameter<double>;
            double value;
            if (parameter != null && parameter.GetValue(out value))
            {
                ((IParameterControllerFunction<double>)GenericFunction).SetValue(value);
            }
        }

        private sealed class AnalogueGainFunction : ParameterControlRealGenericFunction<double>
        {
            private static readonly string[] s_legends = { "Gain", "Gain" };

            private double m_lastParameterValue;
            private double m_lastShownValue = double.NaN;

            /// <summary>
            /// The range is the -100..+100 dB of the device's gain offset; the device limits the
            /// gain it takes.
            /// </summary>
            public AnalogueGainFunction(FunctionId functionId, AutoSection autoSection)
                : base(0, -100, 100)
            {
                SetFunctions(new KnobGenericAssignerFunction(functionId, DisplayAs.DisplayAsReal, s_legends, this),
                    new SnapshotStorageGenericStorage(this, autoSection),
                    new LinkToMasterSlaveGenericGrouping(this));
            }

            public GainOffsetParameterController.Offsetter GainOffsetter { private get; set; }

            private double Offset
            {
                get { return GainOffsetter == null ? 0 : GainOffsetter.Offset; }
            }

            protected override double ToShownValue(double parameterValue)
            {
                m_lastParameterValue = parameterValue;
                m_lastShownValue = parameterValue + Offset;
                return m_lastShownValue;
            }

            /// <summary>
            /// The gain just shown stands for the parameter's value it was shown for, exactly.
            /// </summary>
            protected override double ToParameterValue(double shownValue)
            {
                return shownValue == m_lastShownValue ? m_lastParameterValue : shownValue - Offset;
            }
        }
    }
}
