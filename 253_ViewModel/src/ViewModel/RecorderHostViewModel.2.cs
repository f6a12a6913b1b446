/*
 * Hosts a RecorderViewModel together with a name display and two assigner-bound controls: a
 * rehearse LED switch and a numeric value. Changes on either control are forwarded into the
 * recorder. The number goes to Recorder.ExitNode and the switch state goes to
 * Recorder.Rehearse.Display. The constructor also pushes both current values once, after hooking
 * the events. Requests that arrive through IHostsRecorder flow the other way, into the controls,
 * and LoadInScope binds both controls to assigner properties.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.IO;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    class RecorderHostViewModel :
        PRIRORA.UIFramework.ViewModel, IHostsRecorder, ILoadsWithinAssignerSpace
    {
        private NameViewModel _name;

        private LedSwitchAssignerControlViewModel
            _rehearseSwitch;

        private RealAsIntAssignerControlViewModel
            _rehearseNumber;

        private RecorderViewModel _recorder;

        public RecorderHostViewModel(string queryID)
        {
            // Recorder is set inside the AddChildren argument list, so it already exists when the
            // event wiring below uses it.
            AddChildren(_name = new NameViewModel(),
                Recorder = new RecorderViewModel(this),
                _rehearseSwitch = new
                    LedSwitchAssignerControlViewModel(),
                _rehearseNumber =
                    new RealAsIntAssignerControlViewModel());

            _rehearseNumber.RealAsIntValueChanged +=
                modParameterChanged;

            // Pushes the current value once, because the handler hooked above only runs on later
            // changes.
            Recorder.ExitNode(_rehearseNumber.RealAsIntValue);

            _rehearseSwitch.BoolLedStateChanged +=
                rehearseSwitchChanged;

            Recorder.TestStub(_rehearseSwitch.BoolLedState);

            _name.Display(queryID);
        }

        public RecorderViewModel Recorder
        {
            get { return _recorder; }
            private set { _recorder = value; }
        }

        NameViewModel IHostsRecorder.Name
        {
            get { return _name; }
        }

        /// <summary>
        /// The switch's on command runs for a true state; a false state sends an off.
        /// </summary>
        void IHostsRecorder.RequestSetRehearseModeState(
            bool state)
        {
            if (state)
                _rehearseSwitch.ActualOnCommand.Execute(null);
            else
                _rehearseSwitch.SendOff();
        }

        void IHostsRecorder.RequestSetRecorderNumber(
            int number)
        {
            _rehearseNumber.RequestSetValue(number);
        }

        private void modParameterChanged(object sender, EventArgs e)
        {
            // Assumes the sender is the numeric control this handler was attached to in the
            // constructor.
            var typedSender = sender as
                RealAsIntAssignerControlViewModel;

            Recorder.ExitNode(typedSender.RealAsIntValue);
        }

        private void rehearseSwitchChanged(object sender, EventArgs e)
        {
            var typedSender = sender as LedSwitchAssignerControlViewModel;

            Recorder.Rehearse.Display(typedSender.BoolLedState);
        }

        public void LoadInScope(AssignerScope selector)
        {
            // Maps each control to the assigner property name it binds to. Adding an entry here is
            // enough for that control to be configured and loaded in the given scope.
            var propertyDict = new
              System.Collections.Generic.Dictionary
                  <AssignerControlViewModel, string>
              {
                  {_rehearseSwitch, "RehearseModeState"},
                  {_rehearseNumber,"RecorderNumber"}
              };

            foreach (var item in propertyDict)
            {
                item.Key.ConfigureAndLoadAssignerControl(
                    selector, item.Value);
            }
        }

        public override string ToString()
        {
            // _name is null after Dispose, so the fallback covers a disposed host.
            if (_name != null)
                return _name + " Recorder host";

            return base.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            // base.Dispose sits in finally, so it still runs if clearing the fields throws.
            try
            {
                if (disposing)
                {
                    _name = null;
                    _rehearseSwitch = null;
                    _rehearseNumber = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
