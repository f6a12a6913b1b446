/*
 * Exposes the firmware update trigger as an assigner button function backed by a
 * SolutionSerializer. It subscribes to the serializer's events. A change in update availability
 * toggles the button's input validity, and an update starting pushes a progress popup to the
 * displays. Integer-list input is forwarded to SolutionSerializer.AddXmlFile to start an update.
 */
using System.Collections.Generic;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    internal sealed class ReferenceProvider : AssignerFunction
    {
        private readonly SolutionSerializer engine;

        public ReferenceProvider(SolutionSerializer engine)
            : base("IODoUpdate", AssignerRegularity.Normal,
                0, 0, DisplayAs.Button, null,
                InputValidity.ValidWhenEnabled, OutputValidity.Constant,
                DisplayUnits.Undefined, LedColourType.Off, true)
        {
            this.engine = engine;
            this.engine.UpdateEnabledChanging += UpdateStartingHandler;
            this.engine.UpdateEnabledChanged += UpdateEnabledChangedHandler;
            // Events fire only on later changes, so validity is synced once here. The serializer
            // may already have enabled updates before this subscription existed.
            this.RefreshInputValidity();
        }

        private void RefreshInputValidity()
        {
            this.SetInputValidity(this.engine.UpdateEnabled?InputValidity.ValidWhenEnabled: InputValidity.InvalidWhileDisabled, true);
        }

        private void UpdateStartingHandler(object sender, System.EventArgs e)
        {
            // Opens the progress popup with an empty message and zero progress when an update
            // begins sending.
            this.SetOutput(new ProgressPopupValueEventArgs(true, string.Empty, 0));
        }

        private void UpdateEnabledChangedHandler(object sender, System.EventArgs e)
        {
            this.RefreshInputValidity();
        }

        public void SetOutput(ProgressPopupValueEventArgs e)
        {
            this.SendToDisplays(e);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Other event types are ignored. The list must hold at least three items: two
            // arguments passed through unchanged and the UpdateCard index. The bool result of
            // AddXmlFile is discarded.
            if (e is IntListValueEventArgs intListEvent)
            {
                List<int> args = intListEvent.IntListValue;
                this.engine.AddXmlFile(args[0], args[1], (UpdateCard)args[2]);
            }
        }
    }
}
