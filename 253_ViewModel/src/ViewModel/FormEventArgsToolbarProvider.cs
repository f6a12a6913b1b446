/*
 * Hosts a recorder in a container view model and keeps it in step with two assigner controls: a
 * switch for rehearse mode and a numeric recorder number. The constructor builds four child view
 * models, subscribes to both controls' change events and pushes their current values into the
 * recorder once. Later changes reach the recorder through the two handlers. Requests that arrive
 * through IHostsRecorder go the other way, to the controls, whose change events then update the
 * recorder. LoadInScope registers both controls under string keys so an assigner scope can build
 * them, and Dispose drops the references to the child view models.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.IO;


namespace ViewModel
{
    internal class FormEventArgsToolbarProvider : ContainerViewModel, IHostsRecorder, ILoadsInAssignerScope
    {
        private NameViewModel name;
        private LedSwitchAssignerControlViewModel rehearseModeState;
        private RealAsIntAssignerControlViewModel recorderNumber;
        private RecorderViewModel recorder;

        public RecorderViewModel Recorder {
            get => this.recorder;
            private set{this.recorder = value;}
        }

        NameViewModel IHostsRecorder.Name => this.name;

        public FormEventArgsToolbarProvider(string lockCache)
        {
            // Each assignment inside the array also stores the child in its field, so the fields
            // are set as soon as AddChildren receives the children. The recorder gets this host as
            // its IHostsRecorder.
            base.AddChildren(new PRIRORA.UIFramework.ViewModel[4]
            {
                (PRIRORA.UIFramework.ViewModel) (this.name = new NameViewModel()),

                (PRIRORA.UIFramework.ViewModel) (this.Recorder = new RecorderViewModel((IHostsRecorder) this, "Free Route")),

                (PRIRORA.UIFramework.ViewModel) (this.rehearseModeState = new LedSwitchAssignerControlViewModel()),

                (PRIRORA.UIFramework.ViewModel) (this.recorderNumber = new RealAsIntAssignerControlViewModel())
             });
            // The handler is attached first, and then the current value is pushed once by hand, so
            // the recorder starts from the control's present state and not only from later
            // changes.
            this.recorderNumber.RealAsIntValueChanged += new EventHandler(this.OnRecorderNumberChanged);
            this.Recorder.CloseNetworkAndReplacePage(this.recorderNumber.RealAsIntValue);
            this.rehearseModeState.BoolLedStateChanged += new EventHandler(this.OnRehearseModeStateChanged);
            this.Recorder.InsertDockingPaneAndReplacePage(this.rehearseModeState.BoolLedState);
            // The constructor argument becomes the displayed name, which ToString later uses.
            this.name.Display(lockCache);
        }

        void 
            
        IHostsRecorder.RequestSetRehearseModeState(bool lockCache)
        {
            // Executes the switch's on command for a true value and sends an off for a false
            // one.
            if (lockCache)
                this.rehearseModeState.ActualOnCommand.Execute((object) null);
            else
                this.rehearseModeState.SendOff();
        }

        /// <summary>
        /// The number is not written to the recorder here. It goes through the control, and its
        /// change event then reaches OnRecorderNumberChanged.
        /// </summary>
        void 
            
        IHostsRecorder.RequestSetRecorderNumber(int lockCache) => this.recorderNumber.RequestSetValue(lockCache);

        private void 
            
        OnRecorderNumberChanged(object sender, EventArgs e)
        {
            // Reads the new value from the control that raised the event and not from the field,
            // then forwards it to the recorder.
            RealAsIntAssignerControlViewModel controlViewModel = sender as RealAsIntAssignerControlViewModel;
            this.Recorder.CloseNetworkAndReplacePage(controlViewModel.RealAsIntValue);
        }

        private void 
            
        OnRehearseModeStateChanged(object sender, EventArgs e)
        {
            LedSwitchAssignerControlViewModel controlViewModel = sender as LedSwitchAssignerControlViewModel;
            // Shows the switch's new LED state on the recorder's Rehearse view model.
            this.Recorder.Rehearse.Display(controlViewModel.BoolLedState);
        }

        public void 
            
        LoadInScope(AssignerScope assignerScope)
        {
            // Each control is registered under a fixed key that the scope builds it for.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>() 
            {
                {
                    (IBuildsAssignerControl) this.rehearseModeState,
                    "RehearseModeState"
                } 
               
                ,{
                    (IBuildsAssignerControl) this.recorderNumber,
                    "RecorderNumber"
                }
           
            });
        }

        public override string ToString()
        {
            NameViewModel name = this.name;
            // The name field is null after disposing, and the method then falls back to the base
            // text.
            if (name == null)
                return base.ToString();
            return name + " Recorder host";
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // When called from a finalizer, only the base cleanup in finally runs, and the
                // managed references are left untouched.
                if (!disposing)
                    return;
                this.name = (NameViewModel) null;
                this.rehearseModeState = (LedSwitchAssignerControlViewModel) null;
                this.recorderNumber = (RealAsIntAssignerControlViewModel) null;
            }
            finally
            {
                // The finally block makes the base disposal run even when the method returns early
                // or an exception occurs.
                base.Dispose(disposing);
            }
        }
    }
}
