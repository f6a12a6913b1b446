/*
 * Connects a ToolboxDesigner to an "IODoUpdate" assigner function with on/off display. The
 * designer's update requests are passed on to displays, and its enabled state sets which inputs
 * are valid. Integer lists arriving as input become firmware upgrade requests on the designer.
 */
using System;
using System.Collections.Generic;

using PRIRORA.AssignerLib;

using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    internal sealed class MenuHelper : AssignerFunction
    {
        private readonly ToolboxDesigner generatorSet;

        public MenuHelper(ToolboxDesigner generatorSet)
            : base("IODoUpdate", AssignerRegularity.Single, 0, 0, DisplayAs.OffOrOn, null, InputValidity.ZeroOrOne, OutputValidity.ZeroOrOne, (DisplayUnits)1, 0, true)
        {
            this.generatorSet = generatorSet;

            // The designer's event arguments are dropped; displays always receive a fixed true
            // value with an empty string and zero.
            generatorSet.RequestUpdate += (sender, e) => OnRequestUpdate(new ProgressPopupValueEventArgs(true, String.Empty, 0));
            generatorSet.EnabledChange += (sender, e) => OnEnabledChange();

            // Runs once at construction so that input validity matches the designer's state before
            // any EnabledChange event fires.
            OnEnabledChange();
        }

        private void OnEnabledChange()
        {
            // While the designer is disabled, only zero is accepted as input.
            SetInputValidity(generatorSet.Enabled ? InputValidity.ZeroOrOne : InputValidity.ZeroOnly, true);
        }

        public void OnRequestUpdate(ProgressPopupValueEventArgs sendDataEvent)
        {
            SendToDisplays(sendDataEvent);
        }

        protected override void Input(ValueEventArgs e)
        {
            IntListValueEventArgs valueEventArgs = e as IntListValueEventArgs;

            // Input of any other event type is ignored.
            if (valueEventArgs != null)
            {
                List<int> sendData = valueEventArgs.IntListValue;

                // Needs at least four ints: device count, connector, PageSet ordinal and a local
                // flag where any nonzero value means true; a shorter list makes the indexer throw.
                generatorSet.RequestUpgrade(sendData[0], sendData[1], (PageSet)sendData[2], sendData[3] != 0);
            }
        }
    }
}
