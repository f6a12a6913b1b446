/*
 * Hosts a recorder view model next to a name, a rehearse LED switch and a recorder number control,
 * all added as children of this container. The constructor wires the two controls' change events
 * to the recorder and pushes their current values once, so the recorder starts in step with them.
 * Requests that arrive through the host interface are passed to the controls rather than to the
 * recorder. LoadInScope builds only the two controls into an assigner scope under fixed names.
 */
using System;
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace ViewModel
{
    internal class StreamMenuItemManager : ContainerViewModel, PRIRORA.ViewModel.IO.IHostsRecorder, ILoadsInAssignerScope
    {
        #region Fields

        private PRIRORA.ViewModel.IO.RecorderViewModel _mcoRecorderViewModel;
        private PRIRORA.ViewModel.IO.NameViewModel    _mcoName;

        private LedSwitchAssignerControlViewModel _mcoRehearse;
        private RealAsIntAssignerControlViewModel _mcoRecorderNumber;

        #endregion

        #region ctor

        public StreamMenuItemManager(string instance)
        {
            // The fields and Recorder are assigned inside the array initializer, so they are set
            // before the event wiring below uses them.
            AddChildren(new PRIRORA.UIFramework.ViewModel[] 
            { 
                _mcoName           = new PRIRORA.ViewModel.IO.NameViewModel(),
                Recorder           = new PRIRORA.ViewModel.IO.RecorderViewModel(this, "Free Route"),
                _mcoRehearse       = new LedSwitchAssignerControlViewModel(),
                _mcoRecorderNumber = new RealAsIntAssignerControlViewModel() 
            });

            _mcoRecorderNumber.RealAsIntValueChanged += LoadSymbolAndPublishAssistant;
            // Pushes the starting value once, since the handler only runs on later changes.
            Recorder.CopyProcessAndPublishAssistant(_mcoRecorderNumber.RealAsIntValue);

            _mcoRehearse.BoolLedStateChanged += ToggleMemoryAndPublishAssistant;
            Recorder.EnableProjectAndPublishAssistant(_mcoRehearse.BoolLedState);


            _mcoName.Display(instance);
        }

        #endregion

        #region Props

        public PRIRORA.ViewModel.IO.RecorderViewModel Recorder
        {
            get { return _mcoRecorderViewModel; }
            private set { _mcoRecorderViewModel = value; }
        }

        #endregion

        #region IHostsRecorder

        PRIRORA.ViewModel.IO.NameViewModel PRIRORA.ViewModel.IO.IHostsRecorder.Name
        {
            get { return _mcoName; }
        }

        /// <summary>
        /// Rehearse requests go through the LED control's on-command, or its off for a false
        /// request, rather than writing the recorder directly.
        /// </summary>
        void PRIRORA.ViewModel.IO.IHostsRecorder.RequestSetRehearseModeState(bool rehearseModeState)
        {
            if (rehearseModeState)
                _mcoRehearse.ActualOnCommand.Execute(null);
            else
                _mcoRehearse.SendOff();
        }

        void PRIRORA.ViewModel.IO.IHostsRecorder.RequestSetRecorderNumber(int recorderNumber)
        {
            _mcoRecorderNumber.RequestSetValue(recorderNumber);
        }

        #endregion

        private void LoadSymbolAndPublishAssistant(object sender, EventArgs eventArgs)
        {
            // The sender is the control that raised the event, so the value is read from it.
            var displayAssistant = sender as RealAsIntAssignerControlViewModel;
            
            Recorder.CopyProcessAndPublishAssistant(displayAssistant.RealAsIntValue);
        }

        private void ToggleMemoryAndPublishAssistant(object sender, EventArgs eventArgs)
        {
            var captionAssistant = sender as LedSwitchAssignerControlViewModel;

            // Unlike the constructor's initial call, later rehearse changes only update the
            // recorder's Rehearse display.
            Recorder.Rehearse.Display(captionAssistant.BoolLedState);
        }

        #region ILoadsInAssignerScope

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Only the rehearse switch and the recorder number are built here, keyed by the names
            // given; the name and recorder children are not.
            Extensions.BuildAssignerControls(assignerScope, new Dictionary<IBuildsAssignerControl, string>
            { 
                { _mcoRehearse, "RehearseModeState" },
                { _mcoRecorderNumber, "RecorderNumber" }
            });
        }

        #endregion

        #region ToString

        public override string ToString()
        {
            var name = _mcoName;

            // The name field is null after Dispose, so ToString then falls back to the base text.
            if (name == null)
                return base.ToString();

            return name + " Recorder host";
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // References are cleared only when disposing, and the recorder field is left as it
                // is.
                _mcoName           = null;
                _mcoRehearse = null;
                _mcoRecorderNumber = null;
            }

            base.Dispose(disposing);
        }
    }
}
