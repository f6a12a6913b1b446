using System.Collections.Generic;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// A generic function that enables/disables the output based on input switch state
    /// </summary>
    internal class StubEditor : BoolGenericFunction
    {
        static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
        
        private readonly ConditionToken toneOutput;

        /// <summary>
        /// Null until the centre section is fully created, and shared by all editors.
        /// </summary>
        static IconInvoker toneOutputSlotReporter;

        /// <summary>
        /// A bool is used to store a value meaning that this function should not update its output,
        /// not even on a master value change - it needs to stay the same whilst we are deploying
        /// output to the other connections as we don't want these interim states to appear on the outputs
        /// </summary>
        private bool deploying;

        /// <summary>
        /// Holds only non-master editors, so slot changes never refresh the master.
        /// </summary>
        static readonly List<StubEditor> editors = new List<StubEditor>();

        static StubEditor()
        {
            // Subscribe once the centre section has been fully created.
            TempestCentreSection.CallWhenCentreSectionFullyCreated(OnCentreSectionCreated);
        }

        public StubEditor(string name, AssignerRegularity regularity, int index, int subIndex, ConditionToken output, string[] legends = null)
            : base(defaultValue, false)
        {
            // A null legends argument falls back to the standard tone legends.
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, index, subIndex, legends??StandardLegends.ToneLegends, this), new NoGenericStorage(this), new BoolRelativeMasterSlaveGenericGrouping(this));
            toneOutput = output;

            // Don't add the master editor to any lists as it does not have an output slot
            if (!AssignerRegularityHelper.IsMasterRegularity(regularity))
            {
                editors.Add(this);
            }
        }

        /// <summary>
        /// Takes the tone output slot reporter from the centre section and subscribes to its changes.
        /// </summary>
        static private void OnCentreSectionCreated(object sender, System.EventArgs e)
        {
            toneOutputSlotReporter = TempestCentreSection.TheCentreSection.ToneOutputSlotReporter;

            toneOutputSlotReporter.previousOutput += OnToneOutputSlotsChanged;
        }

        /// <summary>
        /// Whenever the tone output slots change, update every output to reflect it.
        /// </summary>
        static private void OnToneOutputSlotsChanged(object sender, System.EventArgs e)
        {
            foreach (StubEditor editor in editors)
            {
                editor.toneOutput.FormatNode();
            }
        }

        protected override void UpdateHardware()
        {
            toneOutput.SaveMemory();
        }

        public int SelectIcon(FormatComponent component)
        {
            // Until the centre section has been created the reporter is null, and silence is
            // returned instead.
            return toneOutputSlotReporter == null ? FixedRoutes.SILENCE : toneOutputSlotReporter.IncreasePlugin(component);
        }

        protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
        {
            // While deploying, every requested value is forced to false, so the output stays off
            // no matter what the switch or master asks for.
            return deploying ? BoolValueEventArgs.False : requestedVal;
        }

        internal void ToggleDeployment(bool isDeploying)
        {
            // Acts only on a real change, so repeated calls with the same state do not refresh or
            // touch validity again.
            if (deploying != isDeploying)
            {
                deploying = isDeploying;
                // Refreshes only after the flag is set, so that RestrictValue sees the new
                // deploying state.
                RefreshOutputs();
                ((DisableableAssignerFunction)GenericAssignerFunction).SetValidity(!isDeploying);
            }
        }
    }
}
