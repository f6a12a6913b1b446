using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.IO;

namespace ViewModel
{
    /// <summary>
    ///     This ViewModel is designed to represent a recorder.
    /// </summary>
    /// <remarks>
    ///     This class is a initially skeletal and exists to present an AssignerControl so that a subclass can register it
    ///     under a label.
    /// </remarks>
    internal class PackageTypeServerLayout : ContainerViewModel, IHostsRecorder, ILoadsInAssignerScope
    {
        // The backing fields that expose the encapsulated view models.
        private NameViewModel name;
        /// <summary>
        /// Kept as fields so the dispose path can drop them; they are registered under fixed names
        /// in LoadInScope.
        /// </summary>
        private LedSwitchAssignerControlViewModel rehearseModeState;
        private RealAsIntAssignerControlViewModel recorderNumber;
        private RecorderViewModel recorder;


        public PackageTypeServerLayout(string name)
        {
            AddChildren(
                this.name = new NameViewModel(),
                Recorder = new RecorderViewModel(this, "Free Route"),
                rehearseModeState = new LedSwitchAssignerControlViewModel(),
                recorderNumber = new RealAsIntAssignerControlViewModel()
            );

            recorderNumber.RealAsIntValueChanged += RecorderNumberChanged;
            // Handlers are attached before the initial values are pushed, so the recorder starts
            // in step with both controls.
            Recorder.ExtractNetwork(recorderNumber.RealAsIntValue);

            rehearseModeState.BoolLedStateChanged += RehearseModeStateChanged;
            Recorder.CloseBuilder(rehearseModeState.BoolLedState);

            // Intentionally dodge setter constraint to avoid sending unnecessary notification at root scope.
            this.name.Display(name);
        }

        public RecorderViewModel Recorder { get { return recorder; } private set { recorder = value; } }

        NameViewModel IHostsRecorder.Name { get { return name; } }

        void IHostsRecorder.RequestSetRehearseModeState(bool state)
        {
            // The requested state picks the on command or an off.
            if (state)
                rehearseModeState.ActualOnCommand.Execute(null);
            else
                rehearseModeState.SendOff();
        }

        void IHostsRecorder.RequestSetRecorderNumber(int number)
        {
            recorderNumber.RequestSetValue(number);
        }

        private void RecorderNumberChanged(object sender, System.EventArgs e)
        {
            // ReSharper disable once PossibleNullReferenceException
            var recorderNumber = sender as RealAsIntAssignerControlViewModel;
            // ReSharper disable once PossibleNullReferenceException
            Recorder.ExtractNetwork(recorderNumber.RealAsIntValue);
        }

        private void RehearseModeStateChanged(object sender, System.EventArgs e)
        {
            // ReSharper disable once PossibleNullReferenceException
            var rehearseModeState = sender as LedSwitchAssignerControlViewModel;
            // ReSharper disable once PossibleNullReferenceException
            Recorder.Rehearse.Display(rehearseModeState.BoolLedState);
        }

        /// <summary>
        /// Only these two controls are exposed by label; the name and recorder are not registered
        /// here.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {rehearseModeState, "RehearseModeState"},
                {recorderNumber, "RecorderNumber"},
            });
        }

        public override string ToString()
        {
            // Falls back to the base text once Dispose has cleared the name.
            return name == null ? base.ToString() : name + " Recorder host";
        }

        /// <summary>
        /// Only the references are released; base disposal runs in finally even if clearing them
        /// throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    name = null;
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
