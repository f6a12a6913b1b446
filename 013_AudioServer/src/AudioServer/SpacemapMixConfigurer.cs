/*
 * Sets up the mix-level Spacemap OSC control, which has one touch state where the channel
 * configurer has four. BindFunction handles only the mix-level parameter, and its input validity
 * follows the touch state directly. A touch change calls ServerView.RedefineValidity. The handler
 * mapping for the touch state is added to or removed from OscHandlerMapper only when a device and
 * a nonzero channel are known, and UpdateDevice moves it when the manager reports a device.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner;
using PRIRORA.OscControl.Assigner.Spacemap;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;

namespace AudioServer
{
    internal sealed class SpacemapMixConfigurer : OscChannelConfigurer
    {
        #region Constructor
        public SpacemapMixConfigurer(OscServerView serverView) : base(serverView)
        {
            mixLevelTouchControl = new ParameterState(SpacemapOscProtocol.MixLevelTouchParameterId);
            mixLevelTouchControl.ParameterChanged += TouchControlValueChanged;

            Singleton<SpacemapInstanceManager>.Instance.SpacemapDeviceAdded += UpdateDevice;
        }
        #endregion
        #region Members

        #region Internal Methods
        /// <summary>
        /// A null parameterId marks input and output Valid. For MixLevel, input is Valid only while
        /// mixLevelTouchControl is true, and output is always Invalid. Any other id only logs a
        /// warning and leaves the function's validity as it was.
        /// </summary>
        internal override void BindFunction(AssignerFunction function, DeviceParameterId parameterId)
        {
            if (parameterId == null)
            {
                function.SetInputValidity(InputValidity.Valid, true);
                function.SetOutputValidity(OutputValidity.Valid, true);
                return;
            }

            if (ParamsToBeSet.Equals(parameterId))
            {
                var mixLevelAutomated = mixLevelTouchControl.CurrentBoolValue;
                function.SetInputValidity(mixLevelAutomated ? InputValidity.Valid : InputValidity.Invalid, true);
                function.SetOutputValidity(OutputValidity.Invalid, true);
            }
            else
            {
                spacemapTraceSource.TraceEvent(TraceEventType.Warning, 0,
                    $"Invalid DeviceParameterId: {parameterId}");
            }
        }

        protected override void ResendValues() { }

        /// <summary>
        /// Channel 0 counts as no channel, and either guard returns before OscHandlerMapper is
        /// touched.
        /// </summary>
        protected override void RegisterHandlers(int oscChannelNumber, string callerName = "")
        {
            if (Device == null)
            {
                spacemapTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                    "Not registering handlers: Spacemap device hasn't been registered yet.");
                return;
            }

            if (oscChannelNumber == 0)
            {
                spacemapTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                    "Not registering handlers: not a valid OSC channel.");
                return;
            }

            spacemapTraceSource.TraceEvent(TraceEventType.Information, 0,
                $"Registering handlers for {callerName}, channel {oscChannelNumber}");

            Singleton<OscHandlerMapper>.Instance.AddMapping(mixLevelTouchControl, OscDeviceType.Spacemap, Device, oscChannelNumber);
        }

        /// <summary>
        /// The device is passed in so UpdateDevice can remove the mapping from the previous device
        /// before Device changes.
        /// </summary>
        protected override void DeregisterHandlers(TranslatingOscDevice oscDevice,
                                                   int oscChannelNumber, string callerName = "")
        {
            if (oscDevice == null)
            {
                spacemapTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                    "Not de-registering handlers: Spacemap device hasn't been registered yet.");
                return;
            }

            if (oscChannelNumber == 0)
            {
                spacemapTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                    "Not de-registering handlers: not a valid OSC channel.");
                return;
            }

            spacemapTraceSource.TraceEvent(TraceEventType.Information, 0,
                $"De-registering handlers for {callerName}, channel {oscChannelNumber}");

            Singleton<OscHandlerMapper>.Instance.RemoveMapping(mixLevelTouchControl, OscDeviceType.Spacemap, oscDevice, oscChannelNumber);
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// No automated set is kept here, because BindFunction reads CurrentBoolValue itself, so
        /// redefining validity is all a touch change needs.
        /// </summary>
        private void TouchControlValueChanged(object sender, EventArgs e)
        {
            ServerView.RedefineValidity();
        }

        private void UpdateDevice(object sender, EventArgs e)
        {
            int oscChannelNumber;
            ServerView.GetOscChannelNumber(out oscChannelNumber);

            // Deregistration has to use the old Device, so it happens before the assignment. A
            // null new device makes RegisterHandlers log and return.
            if (Device != null && oscChannelNumber != 0)
            {
                DeregisterHandlers(Device, oscChannelNumber);
            }

            Device = Singleton<SpacemapInstanceManager>.Instance.SpacemapDevice;

            if (oscChannelNumber != 0)
            {
                RegisterHandlers(oscChannelNumber);
            }
        }
        #endregion
        #endregion

        #region Members
        private readonly ParameterState mixLevelTouchControl;

        private static readonly SeverityTraceSource spacemapTraceSource = new SeverityTraceSource(nameof(SpacemapMixConfigurer), SourceLevels.Warning);
        /// <summary>
        /// The one parameter this configurer binds; BindFunction compares incoming ids against it.
        /// </summary>
        private static readonly DeviceParameterId ParamsToBeSet = SpacemapOscProtocol.MixLevelParameterId;
        #endregion
    }
}
