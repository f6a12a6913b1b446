/*
 * Hosts a RecorderViewModel and keeps it in step with two assigner controls: a rehearse-mode LED
 * switch and a recorder-number value. The constructor creates the children, subscribes to each
 * control's change event and pushes the controls' current values into the recorder once, so the
 * recorder starts from the controls' state. After that, changes flow from the controls through the
 * two handlers into the recorder. Requests that arrive through IHostsRecorder are passed on to the
 * controls. LoadInScope binds both controls to their assigner keys.
 */
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.IO;
using System;
using System.Collections.Generic;

namespace ViewModel
{
   internal class DeviceInvokerReferenceToken : ContainerViewModel, IHostsRecorder, ILoadsInAssignerScope
   {
      NameViewModel nameViewModel;
      LedSwitchAssignerControlViewModel rehearseModeControl;
      RealAsIntAssignerControlViewModel recorderNumberControl;
      RecorderViewModel recorder;

      public DeviceInvokerReferenceToken(string name)
      {
         // Arguments are evaluated left to right, so the recorder is built with this host before
         // rehearseModeControl and recorderNumberControl are assigned, and both control fields are
         // still null while the recorder's constructor runs.
         AddChildren(
            nameViewModel = new NameViewModel(),
            Recorder = new RecorderViewModel(this, "Free Route"),
            rehearseModeControl = new LedSwitchAssignerControlViewModel(),
            recorderNumberControl = new RealAsIntAssignerControlViewModel());

         recorderNumberControl.RealAsIntValueChanged += OnRecorderNumberChanged;
         Recorder.AddContextAndPublishLine(recorderNumberControl.RealAsIntValue);

         rehearseModeControl.BoolLedStateChanged += OnRehearseModeStateChanged;
         Recorder.UncheckDeviceAndPublishLine(rehearseModeControl.BoolLedState);

         nameViewModel.Display(name);
      }

      public RecorderViewModel Recorder
      {
         get { return recorder; }
         private set { recorder = value; }
      }

      NameViewModel IHostsRecorder.Name
      {
         get { return nameViewModel; }
      }

      /// <summary>
      /// The control's on-command is executed for a true state, and an off is sent for a false
      /// one.
      /// </summary>
      void IHostsRecorder.RequestSetRehearseModeState(bool state)
      {
         if (state)
            rehearseModeControl.ActualOnCommand.Execute(null);
         else
            rehearseModeControl.SendOff();
      }
      void IHostsRecorder.RequestSetRecorderNumber(int number)
      {
         // This only forwards the number to the control. The recorder sees the new number only
         // when the control raises RealAsIntValueChanged, which OnRecorderNumberChanged handles.
         recorderNumberControl.RequestSetValue(number);
      }
      private void OnRecorderNumberChanged(object sender, EventArgs e)
      {
         RealAsIntAssignerControlViewModel stateChanged = sender as RealAsIntAssignerControlViewModel;
         Recorder.AddContextAndPublishLine(stateChanged.RealAsIntValue);
      }
      private void OnRehearseModeStateChanged(object sender, EventArgs e)
      {
         LedSwitchAssignerControlViewModel stateChanged = sender as LedSwitchAssignerControlViewModel;
         Recorder.Rehearse.Display(stateChanged.BoolLedState);
      }

      public void LoadInScope(AssignerScope assignerScope)
      {
         assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>()
            {
                { rehearseModeControl, "RehearseModeState" },
                { recorderNumberControl, "RecorderNumber" },
            });
      }

      public override string ToString()
      {
         NameViewModel hostName = nameViewModel;
         // After Dispose clears nameViewModel, this falls back to the base text.
         return hostName == null ? base.ToString() : (hostName + " Recorder host");
      }

      protected override void Dispose(bool disposing)
      {
         try
         {
            if (disposing)
            {
               nameViewModel = null;
               rehearseModeControl = null;
               recorderNumberControl = null;
            }
         }
         finally
         {
            base.Dispose(disposing);
         }
      }
   }
}
