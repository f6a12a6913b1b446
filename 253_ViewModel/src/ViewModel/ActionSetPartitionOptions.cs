/*
 * A container view model for a device hosting a recorder, made of a name display, a rehearse-mode
 * LED switch and a recorder-number control. The constructor creates these children, subscribes to
 * both controls' change events and pushes each control's current value to Recorder once, so
 * Recorder starts in step before any event fires. Requests made through IHostsRecorder go to the
 * controls, not to Recorder; Recorder only learns of a change through the change handlers.
 * LoadInScope builds the two controls under fixed names.
 */
using System;
using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    using PRIRORA.ViewModel.IO;

    /// <summary>
    ///     Represents a device which hosts a Madi Recorder.
    /// </summary>
    internal class ActionSetPartitionOptions : ContainerViewModel, IHostsRecorder, ILoadsInAssignerScope
    {
        /// <summary>
        ///     Name of the device hosting the Recorder.
        /// </summary>
        private NameViewModel nameViewModel;

        private LedSwitchAssignerControlViewModel rehearseModeState;

        /// <summary>
        ///     The number of the Recorder.
        /// </summary>
        private RealAsIntAssignerControlViewModel recorderNumber;

        private RecorderViewModel recorder;

        public ActionSetPartitionOptions(string name)
        {
            // Arguments run left to right, so when RecorderViewModel receives this, nameViewModel
            // is already set but rehearseModeState and recorderNumber are still null; Recorder
            // itself is assigned here, before the calls below use it.
            AddChildren(
                nameViewModel = new NameViewModel(),
                Recorder = new RecorderViewModel(
                    this,
                    "Free Route"
                ),
                rehearseModeState = new LedSwitchAssignerControlViewModel(),
                recorderNumber = new RealAsIntAssignerControlViewModel()
            );
            // Subscribing first and then pushing the current value means Recorder holds the
            // present value now and gets every later change from the handler.
            recorderNumber.RealAsIntValueChanged += OnRecorderNumberChanged;
            Recorder.SaveConditionAndSaveStream(recorderNumber.RealAsIntValue);
            rehearseModeState.BoolLedStateChanged += OnRehearseModeStateChanged;
            Recorder.DetachEmulatorAndSaveStream(rehearseModeState.BoolLedState);
            nameViewModel.Display(name);
        }

        public RecorderViewModel Recorder {
            get => recorder;
            private set => recorder = value;
        }

        NameViewModel IHostsRecorder.Name => nameViewModel;

        /// <summary>
        /// The state argument selects whether the LED switch's on command is run or the switch
        /// is sent off.
        /// </summary>
        void IHostsRecorder.RequestSetRehearseModeState(bool state)
        {
            // True runs the switch's on command with a null parameter; false sends it off, and any
            // resulting BoolLedStateChanged reaches Recorder through OnRehearseModeStateChanged.
            if (state)
                rehearseModeState.ActualOnCommand.Execute(null);
            else
                rehearseModeState.SendOff();
        }

        void IHostsRecorder.RequestSetRecorderNumber(int number)
        {
            // Setting the value through the control keeps Recorder updated only through
            // OnRecorderNumberChanged.
            recorderNumber.RequestSetValue(number);
        }

        private void OnRecorderNumberChanged(object sender, EventArgs e)
        {
            // The handler is only attached to recorderNumber, so sender is that control.
            var controlViewModel = sender as RealAsIntAssignerControlViewModel;
            Recorder.SaveConditionAndSaveStream(controlViewModel.RealAsIntValue);
        }

        private void OnRehearseModeStateChanged(object sender, EventArgs e)
        {
            var controlViewModel = sender as LedSwitchAssignerControlViewModel;
            Recorder.Rehearse.Display(controlViewModel.BoolLedState);
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(
                new Dictionary<IBuildsAssignerControl, string>
                {
                    { rehearseModeState, "RehearseModeState" },
                    { recorderNumber, "RecorderNumber" }
                }
            );
        }

        public override string ToString()
        {
            var viewModel = nameViewModel;
            // After Dispose(true) the field is null, so the base text is used instead.
            if (viewModel == null) return base.ToString();

            return $"{viewModel} Recorder host";
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The finally block makes the base dispose run even if clearing the fields throws.
                if (disposing)
                {
                    nameViewModel = null;
                    rehearseModeState = null;
                    recorderNumber = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
