using System;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Settings;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.StatusBarLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Timecode Frame Rate setting. This class tells the
    /// <see cref="PRIRORA.TalbeVik.TimecodeLib.TimecodePortManager"/> that the requested timecode frame rate
    /// has changed, so that the comparison between requested and actual timecode frame rate can be kept
    /// up to date, and the operator warned if there's a problem.
    /// </summary>
    internal class ActivatorProvider : MenuItemAttribute<eFrameRate>
    {
        private readonly ReadonlyLedAssignerFunction differLed;
        private readonly FrameRateComparer frameRateComparer;

        public ActivatorProvider(string name, string[] legends, eFrameRate initialValue, CmdLevel cmdLevel = null)
            : base(name, legends, new EnumValueEventArgs<eFrameRate>(initialValue),
                cmdLevel, GenericFunctionStorageClass.SpillSetting, null)
        {
            // The object is created only for what its constructor does; the reference is
            // discarded.
            var _ = new ReceivedFrameRateAssignerFunction(
                 "Received" + name, AssignerRegularity.LocalNetworkAdapter, 0, 0,
                 initialValue
             );
            // Without this option, frameRateComparer and differLed both stay null and no mismatch
            // warning is shown.
            if (Options.Options.HasTimecodeFrameRateComparer)
            {
                frameRateComparer = new FrameRateComparer();
                this.frameRateComparer.ActualAndRequestedDifferChanged += OnActualAndRequestedDifferChanged;
                differLed = new ReadonlyLedAssignerFunction(
                    "ActualAndRequestedFrameRatesDiffer",
                    AssignerRegularity.LocalNetworkAdapter, 0, 0, frameRateComparer.ActualAndRequestedDiffer ? 
                        LedValueEventArgs.On : LedValueEventArgs.Off, null, LedColourType.Off);
            }
        }

        /// <summary>
        /// Called when the <see cref="FrameRateComparer"/> notified us that something
        /// has changed. If the frame rate comparison has been enabled the <see cref="FrameRateComparer"/> raises an event
        /// notifying us when the actual or the requested frame rate changes or when the timecode comes and goes.
        /// </summary>
        private void OnActualAndRequestedDifferChanged(object sender, EventArgs e)
        {
            // This runs on the comparer's timer thread, not the thread that changed the setting.
            bool differ = this.frameRateComparer.ActualAndRequestedDiffer;
            string requested = EnumExtensions.ToDescription(this.frameRateComparer.RequestedFrameRate);
            string actual = EnumExtensions.ToDescription(this.frameRateComparer.ActualFrameRate);
            differLed.SendToDisplays(differ ?
                LedValueEventArgs.On : LedValueEventArgs.Off);
            if (differ)
            {
                StatusBar.SendMessage(new WarningMsgEventArgs(
                    $"The actual timecode format value ({actual}) " +
                    $"differs from the requested value ({requested}).",
                    MsgAssignerArgs.StatusMessageDuration.Long));
            }
            else
            {
                // A match message is sent only after a difference clears, because the event fires
                // only on transitions.
                StatusBar.SendMessage(new StatusMsgEventArgs(
                    $"The actual and requested timecode format values ({actual}) now match.",
                    MsgAssignerArgs.StatusMessageDuration.Long));
            }
        }

        protected override void UpdateHardware()
        {
            // This is a reference cast, so a value of another type throws rather than becoming
            // null. Only a null CurrentValue skips the update.
            var newEFrameRate = (EnumValueEventArgs<eFrameRate>)CurrentValue;
            if (newEFrameRate != null)
            {
                // Inform the TimecodePortManager that
                // there's been a change to the frame rate
                Singleton<TimecodePortManager>.Instance.FrameRate =
                    new CFrameRate(newEFrameRate.EnumValue);
                // frameRateComparer is null when the comparer option is off, so this call is then
                // skipped.
                frameRateComparer?.RequestedFrameRateChanged(newEFrameRate.EnumValue);
            }
        }
    }
}
