/*
 * Drives one LED from three monitored LEDs, each attached through an automatic control by function
 * id. Each handler records whether its LED is lit, treating non-LED values as unlit, and then
 * recomputes the output. The output is lit only when the first LED is lit together with the second
 * or third. Input to this function is ignored.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class PluginLayout : AssignerFunction
    {

        /// <summary>
        /// LED that is lit when the first monitored LED is lit
        /// together with either of the other two.
        /// </summary>
        /// <param name="childHandler">Function Id</param>
        /// <param name="sessionPosition">function Id of the first monitored LED</param>
        /// <param name="idInstance">function Id of the second monitored LED</param>
        /// <param name="userDataAvailable">function Id of the third monitored LED</param>
        public PluginLayout(string childHandler, NetworkFunctionId sessionPosition,
                                    NetworkFunctionId idInstance, NetworkFunctionId userDataAvailable)
            : base(childHandler, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsSwitch,
                LedValueEventArgs.Create(LedStatus.Off, LedColourType.NotSet, LedColourType.NotSet), InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            // Handlers are subscribed before each AssignById, so a value delivered during
            // assignment is not missed.
            lockModeControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerConsole, 0, 0);
            lockModeControl.DisplayChanged += OnLockModeChanged;
            Assigner.TheAssigner.AssignById(lockModeControl, sessionPosition, sessionPosition.Location);

            lockStateControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerConsole, 0, 0);
            lockStateControl.DisplayChanged += OnLockStateChanged;
            Assigner.TheAssigner.AssignById(lockStateControl, idInstance, idInstance.Location);

            setupModeControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerConsole, 0, 0);
            setupModeControl.DisplayChanged += OnSetupModeChanged;
            Assigner.TheAssigner.AssignById(setupModeControl, userDataAvailable, userDataAvailable.Location);
        }
        #region "Fields"
        static readonly LedValueEventArgs ledOn = LedValueEventArgs.Create(LedStatus.On, LedColourType.NotSet, LedColourType.NotSet);
        static readonly LedValueEventArgs ledOff = LedValueEventArgs.Create(LedStatus.Off, LedColourType.NotSet, LedColourType.NotSet);
        readonly AutoEventAssignerControl lockModeControl;
        readonly AutoEventAssignerControl lockStateControl;
        readonly AutoEventAssignerControl setupModeControl;
        /// <summary>
        /// These flags start false, so the LED stays off until the first monitored LED reports lit.
        /// </summary>
        bool lockModeOn;
        bool lockStateOn;
        bool setupModeOn;

        #endregion

        #region "Methods"
        private void OnLockModeChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs displayData = e as LedValueEventArgs;

            lockModeOn = (null != displayData) && (displayData.LedStatus != LedStatus.Off);
            UpdateLed();
        }

        private void OnLockStateChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs displayData = e as LedValueEventArgs;

            lockStateOn = (null != displayData) && (displayData.LedStatus != LedStatus.Off);
            UpdateLed();
        }

        private void OnSetupModeChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs displayData = e as LedValueEventArgs;

            setupModeOn = (null != displayData) && (displayData.LedStatus != LedStatus.Off);
            UpdateLed();
        }

        protected override void Input(ValueEventArgs e)
        {
        }

        void UpdateLed()
        {
            // Example: first lit, second off, third lit gives on. If the first is off, the output
            // is off whatever the other two show.
            SendToDisplays((lockModeOn && (lockStateOn || setupModeOn)) ? ledOn : ledOff);
        }
        #endregion
    }
}
