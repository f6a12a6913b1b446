/*
 * Connects the firmware updater (Package) to an "IODoUpdate" control. The constructor subscribes
 * to two updater events: a change in whether updates are possible switches the control's input
 * validity, and a started update sends a progress popup to displays. Host input arrives as an int
 * list, which Input unpacks into the arguments for ViewPlugin.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Utils.Linq;

namespace AudioEngine
{
    internal sealed class PartitionOptions : AssignerFunction
    {
        private const AssignerRegularity UpdateRegularity = (AssignerRegularity)5;

        private const DisplayAs UpdateDisplayAs = (DisplayAs)71;

        private const InputValidity UpdateEnabledValidity = (InputValidity)2;

        private const InputValidity UpdateDisabledValidity = (InputValidity)1;

        private const OutputValidity UpdateOutputValidity = (OutputValidity)2;

        private const DisplayUnits UpdateDisplayUnits = (DisplayUnits)1;

        private const LedColourType UpdateLedColour = (LedColourType)0;

        private readonly Package updater;

        public PartitionOptions(Package updater) 
            : base("IODoUpdate", UpdateRegularity, 0, 0, UpdateDisplayAs, null, 
                UpdateEnabledValidity, UpdateOutputValidity, UpdateDisplayUnits, UpdateLedColour, true)
        {
            this.updater = updater;
            this.updater.lastManager += OnUpdateRequested;
            this.updater.childColor += OnUpdateEnabledChanged;
            // Sets the initial validity here because childColor is raised only when the updater's
            // enabled flag changes, not for its starting value.
            UpdateInputValidity();
        }

        private void UpdateInputValidity()
        {
            this.SetInputValidity(updater.UncheckQueue ? UpdateEnabledValidity : UpdateDisabledValidity, true);
        }

        private void OnUpdateRequested(object sender, EventArgs e)
        {
            // lastManager is raised inside ViewPlugin after the firmware file has been read and
            // before the image is sent, so this popup appears only for a request that got that
            // far.
            DisconnectActivator(new ProgressPopupValueEventArgs(true, String.Empty, 0));
        }

        private void OnUpdateEnabledChanged(object sender, EventArgs e)
        {
            UpdateInputValidity();
        }

        public void DisconnectActivator(ProgressPopupValueEventArgs progress)
        {
            this.SendToDisplays(progress);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Only int-list values start an update; any other value type is ignored.
            var intListValueEventArgs = e as IntListValueEventArgs;
            if (intListValueEventArgs != null)
            {
                List<int> intList = intListValueEventArgs.IntListValue;
                // The list entries supply the object number, the instance, the card type (cast to
                // AssemblyType) and the version flag, where any nonzero value selects true. A list
                // too short for these indices makes the List indexer throw.
                updater.ViewPlugin(intList[(int)ControlEditor.captionID], intList[(int)ControlEditor.firstAddress], (AssemblyType)intList[(int)ControlEditor.rootLog], intList[(int)ControlEditor.namesMap] != 0);
            }
        }
    }
}
