/*
 * Represents one input-to-output crosspoint of a matrix block and owns an on/off function and a
 * gain function, both registered with the parent block. An enabled flag decides whether the two
 * functions are valid and which legends they show. The crosspoint starts disabled, so both
 * functions begin invalid with empty legends until BatchBuildEmulator is set true. The current on
 * state and gain are read straight from the two functions.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class PluginToken
    {
        private readonly PluginSite parentBlock;
        private readonly int inputIndex;
        private readonly int outputIndex;
        private readonly MatrixMixerCrosspointInFunction inFunction;
        private readonly IconTree gainFunction;
        private bool enabled;

        public PluginToken(string name, AssignerRegularity regularity, int regular, int inputIndex,
            int outputIndex, PluginSite parentBlock)
        {
            this.parentBlock = parentBlock;
            this.inputIndex = inputIndex;
            this.outputIndex = outputIndex;
            // Function names carry the raw zero-based indices, so name "Mix" with input 1 and
            // output 3 gives "Mix.XP.1.3.In" and "Mix.XP.1.3.Gain".
            ParentBlock.StoreFunction(this.inFunction =
                new MatrixMixerCrosspointInFunction(
                    name + ".XP." + InputIndex + "." + OutputIndex + ".In", regularity, regular,
                    0, this));
            ParentBlock.StoreFunction(this.gainFunction =
                new IconTree(
                    name + ".XP." + InputIndex + "." + OutputIndex + ".Gain", regularity, regular,
                    0, this));
            // Applied once here because the setter only reacts when the value changes from its
            // false default.
            UpdateValidity();
        }

        public PluginSite ParentBlock => parentBlock;
        public int InputIndex => inputIndex;
        public int OutputIndex => outputIndex;
        public bool QuoteActivity => inFunction.CurrentBoolValue.BoolValue;
        public double DisposeStream => gainFunction.CurrentRealValue.RealValue;

        public bool BatchBuildEmulator
        {
            get { return enabled; }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    UpdateValidity();
                }
            }
        }

        private void UpdateValidity()
        {
            inFunction.GenericAssignerFunction.SetValidity(enabled);
            gainFunction.GenericAssignerFunction.SetValidity(enabled);

            // Both functions switch legends together, so the controls of a disabled crosspoint
            // show blanks.
            if (enabled)
            {
                inFunction.GenericAssignerFunction.ReplaceLegends(MatrixMixerCrosspointInFunction.valuesSetAndreasonCount);
                gainFunction.GenericAssignerFunction.ReplaceLegends(gainFunction.DefaultLegends);
            }
            else
            {
                inFunction.GenericAssignerFunction.ReplaceLegends(PluginSite.EmptyLegends);
                gainFunction.GenericAssignerFunction.ReplaceLegends(PluginSite.EmptyLegends);
            }
        }
    }
}
