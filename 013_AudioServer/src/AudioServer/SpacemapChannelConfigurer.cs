/*
 * Sets up the per-channel Spacemap OSC control. The constructor registers two real-value range
 * converters, one for rate and one for spread. It also creates four touch states and subscribes to
 * device-added, touch-change and generic-function destination events. Touch states fill the shared
 * _automatedParameters set through the _touchParams table. BindFunction reads that set, together
 * with the trajectory and map names, to choose each function's input validity, and any touch or
 * destination change calls ServerView.RedefineValidity. OSC handler mappings exist only while a
 * device and a nonzero channel are both known, and UpdateDevice moves them from the old device to
 * the new one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner;
using PRIRORA.OscControl.Assigner.Spacemap;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class SpacemapChannelConfigurer : OscChannelConfigurer
    {
        #region Constructor
        public SpacemapChannelConfigurer(OscServerView serverView) : base(serverView)
        {
            // The converter's own constructor wires its events and calls
            // Assigner.TheAssigner.AssignById, so creating it is the whole setup for rate.
            var rateIndex = OscDeviceMapping.GetParameterIndex(OscDeviceType.Spacemap, SpacemapOscProtocol.RateParameterId);
            new RealFunctionRangeConverter("SpacemapRateConverter", "RealOscFunction",
                                           serverView.Regularity,
                                           serverView.Regular,
                                           rateIndex,
                                           DisplayAs.SpacemapRate,
                                           rateRefPoints,
                                           rateMappedValues);

            var spreadIndex = OscDeviceMapping.GetParameterIndex(OscDeviceType.Spacemap, SpacemapOscProtocol.SpreadParameterId);
            // Spread uses the min/max form: a 0 to 100 range shown as an integer percentage on an
            // inverse sinusoidal scale.
            new RealFunctionRangeConverter("SpacemapSpreadConverter", "RealOscFunction",
                                           serverView.Regularity,
                                           serverView.Regular,
                                           spreadIndex,
                                           0d,
                                           100d,
                                           DisplayAs.IntegerPercentage,
                                           ScaleType.InverseSinusoidal);

            // Each touch state is built from a touch parameter id that is also a key of
            // _touchParams, which is how TouchControlValueChanged finds the parameters it affects.
            xyTouchControl = new ParameterState(SpacemapOscProtocol.XyTouchParameterId);
            cfTouchControl = new ParameterState(SpacemapOscProtocol.CrossfadeTouchParameterId);
            spreadTouchControl = new ParameterState(SpacemapOscProtocol.SpreadTouchParameterId);
            rateTouchControl = new ParameterState(SpacemapOscProtocol.RateTouchParameterId);

            xyTouchControl.ParameterChanged += TouchControlValueChanged;
            cfTouchControl.ParameterChanged += TouchControlValueChanged;
            spreadTouchControl.ParameterChanged += TouchControlValueChanged;
            rateTouchControl.ParameterChanged += TouchControlValueChanged;

            // On SpacemapDeviceAdded, UpdateDevice moves the handler mappings onto the manager's
            // current device.
            Singleton<SpacemapInstanceManager>.Instance.SpacemapDeviceAdded += UpdateDevice;

            // Only OscGenericFunction instances present in AllGenericFunctions at construction are
            // subscribed. A destination change on any of them calls RedefineValidity.
            foreach (GenericFunction gf in serverView.AllGenericFunctions)
            {
                if (gf is OscGenericFunction ogf)
                {
                    ogf.DestinationChanged += GenericFunctionDestinationChanged;
                }
            }

            _ssFunctionCollection = new RegisteredFunctionsCollection(serverView.Regularity, serverView.Regular);
        }
        #endregion
        #region Members

        #region Internal Methods
        /// <summary>
        /// A null parameterId marks both input and output Valid and stops. Otherwise input starts
        /// Invalid and is raised to Valid by any matching rule below, and output is always set
        /// Invalid.
        /// </summary>
        internal override void BindFunction(AssignerFunction function, DeviceParameterId parameterId)
        {
            if (parameterId == null)
            {
                function.SetInputValidity(InputValidity.Valid, true);
                function.SetOutputValidity(OutputValidity.Valid, true);
                return;
            }

            // A name equal to SpacemapNoneName means that slot is unassigned, so each flag is true
            // only when a real name is set.
            var trajValid = !ServerView.GetParamByIndex(OscDeviceMapping.GetParameterIndex(OscDeviceType.Spacemap, SpacemapOscProtocol.TrajectoryNameParameterId)).Equals(SpacemapNoneName);
            var AValid = !ServerView.GetParamByIndex(OscDeviceMapping.GetParameterIndex(OscDeviceType.Spacemap, SpacemapOscProtocol.SpacemapANameParameterId)).Equals(SpacemapNoneName);
            var BValid = !ServerView.GetParamByIndex(OscDeviceMapping.GetParameterIndex(OscDeviceType.Spacemap, SpacemapOscProtocol.SpacemapBNameParameterId)).Equals(SpacemapNoneName);
            // anyMapSelected is true only when exactly one of A and B is assigned. With both
            // assigned, neither it nor noMapSelected holds, so CrossFade stays Invalid unless it
            // is touch-automated.
            var anyMapSelected = AValid != BValid;
            var noMapSelected = !AValid && !BValid;

            var validity = InputValidity.Invalid;

            // With no map assigned every parameter is Valid, and a parameter in the automated set
            // is Valid whatever the names are. Example: XY touch on puts X and Y position in the
            // set, so both are Valid even with both maps assigned.
            if (noMapSelected || _automatedParameters.Contains(parameterId))
            {
                validity = InputValidity.Valid;
            }
            else
            {
                if (anyMapSelected && parameterId.Equals(SpacemapOscProtocol.CrossFadeParameterId))
                {
                    validity = InputValidity.Valid;
                }

                // With the trajectory unassigned, trajectory status and rate are Valid. When a
                // trajectory is set they stay Invalid unless they are automated.
                if (!trajValid)
                {
                    if (parameterId.Equals(SpacemapOscProtocol.TrajectoryStatusParameterId)
                        || parameterId.Equals(SpacemapOscProtocol.RateParameterId))
                    {
                        validity = InputValidity.Valid;
                    }
                }
            }

            function.SetInputValidity(validity, true);
            function.SetOutputValidity(OutputValidity.Invalid, true);
        }

        protected override void ResendValues() { }

        /// <summary>
        /// Channel 0 is treated as no channel. Both guards return before OscHandlerMapper is
        /// touched, so a call made before the device exists adds nothing, and UpdateDevice
        /// registers once the device is set.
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

            // All four touch states map to the same device and channel, and DeregisterHandlers
            // removes exactly this set.
            Singleton<OscHandlerMapper>.Instance.AddMapping(xyTouchControl, OscDeviceType.Spacemap, Device, oscChannelNumber);
            Singleton<OscHandlerMapper>.Instance.AddMapping(cfTouchControl, OscDeviceType.Spacemap, Device, oscChannelNumber);
            Singleton<OscHandlerMapper>.Instance.AddMapping(spreadTouchControl, OscDeviceType.Spacemap, Device, oscChannelNumber);
            Singleton<OscHandlerMapper>.Instance.AddMapping(rateTouchControl, OscDeviceType.Spacemap, Device, oscChannelNumber);
        }

        /// <summary>
        /// Takes the device as an argument instead of reading Device, so UpdateDevice can remove
        /// mappings from the old device before Device is replaced.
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

            Singleton<OscHandlerMapper>.Instance.RemoveMapping(xyTouchControl, OscDeviceType.Spacemap, oscDevice, oscChannelNumber);
            Singleton<OscHandlerMapper>.Instance.RemoveMapping(cfTouchControl, OscDeviceType.Spacemap, oscDevice, oscChannelNumber);
            Singleton<OscHandlerMapper>.Instance.RemoveMapping(spreadTouchControl, OscDeviceType.Spacemap, oscDevice, oscChannelNumber);
            Singleton<OscHandlerMapper>.Instance.RemoveMapping(rateTouchControl, OscDeviceType.Spacemap, oscDevice, oscChannelNumber);
        }
        #endregion
        #region Private Methods
        private void UpdateDevice(object sender, EventArgs e)
        {
            // The channel is read once and used for both the removal and the new registration.
            int oscChannelNumber;
            ServerView.GetOscChannelNumber(out oscChannelNumber);

            // Removal has to come before the assignment below, because after it Device no longer
            // refers to the device holding the old mappings.
            if (Device != null && oscChannelNumber != 0)
            {
                DeregisterHandlers(Device, oscChannelNumber);
            }

            // If the manager's device is null, RegisterHandlers logs and returns, leaving no
            // mappings.
            Device = Singleton<SpacemapInstanceManager>.Instance.SpacemapDevice;

            if (oscChannelNumber != 0)
            {
                RegisterHandlers(oscChannelNumber);
            }
        }

        /// <summary>
        /// Only a ParameterState sender whose id is a key in _touchParams changes anything. True
        /// adds each affected id to _automatedParameters and false removes them, and the HashSet
        /// makes repeated true events harmless. Example: crossfade touch true adds CrossFade, false
        /// removes it, and either way validity is redefined.
        /// </summary>
        private void TouchControlValueChanged(object sender, EventArgs e)
        {
            var auto = sender as ParameterState;
            if (auto != null && _touchParams.TryGetValue(auto.DeviceParameterId, out HashSet<DeviceParameterId> deps))
            {
                if (auto.CurrentBoolValue)
                {
                    foreach (var affectedParam in deps)
                    {
                        _automatedParameters.Add(affectedParam);
                    }
                }
                else
                {
                    foreach (var affectedParam in deps)
                    {
                        _automatedParameters.Remove(affectedParam);
                    }
                }

                ServerView.RedefineValidity();
            }
        }

        private void GenericFunctionDestinationChanged(object sender, EventArgs e)
        {
            ServerView.RedefineValidity();
        }

        #endregion
        #endregion

        #region Members
        /// <summary>
        /// BindFunction compares the trajectory, map A and map B name parameters against this value
        /// to decide whether each slot is assigned.
        /// </summary>
        private const string SpacemapNoneName = "(unassigned)";

        private readonly ParameterState xyTouchControl;
        private readonly ParameterState cfTouchControl;
        private readonly ParameterState spreadTouchControl;
        private readonly ParameterState rateTouchControl;

        private readonly RegisteredFunctionsCollection _ssFunctionCollection;

        /// <summary>
        /// Holds the parameters whose touch state is true. The initial capacity 5 matches the five
        /// distinct ids listed in _touchParams.
        /// </summary>
        private readonly HashSet<DeviceParameterId> _automatedParameters = new HashSet<DeviceParameterId>(5);

        private static readonly SeverityTraceSource spacemapTraceSource = new SeverityTraceSource(nameof(SpacemapChannelConfigurer), SourceLevels.Warning);
        /// <summary>
        /// Paired by position with rateMappedValues: control points 0, 1/3, 2/3 and 1 correspond to
        /// -10, -1, 1 and 10.
        /// </summary>
        private static readonly double[] rateRefPoints = { 0.0, 1.0 / 3.0, 2.0 / 3.0, 1.0 };
        private static readonly double[] rateMappedValues = { -10.0, -1.0, 1.0, 10.0 };

        /// <summary>
        /// Maps each touch parameter id to the parameters it puts under automation, with XY touch
        /// covering both X and Y position. No affected id appears under two touches, so releasing
        /// one touch never clears another touch's entries.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, HashSet<DeviceParameterId>> _touchParams = new Dictionary<DeviceParameterId, HashSet<DeviceParameterId>>()
        {
            { SpacemapOscProtocol.XyTouchParameterId,  new HashSet<DeviceParameterId>()
                                                        { SpacemapOscProtocol.XPositionParameterId, SpacemapOscProtocol.YPositionParameterId } },
            { SpacemapOscProtocol.CrossfadeTouchParameterId, new HashSet<DeviceParameterId>()
                                                        { SpacemapOscProtocol.CrossFadeParameterId } },
            { SpacemapOscProtocol.SpreadTouchParameterId, new HashSet<DeviceParameterId>()
                                                        { SpacemapOscProtocol.SpreadParameterId } },
            { SpacemapOscProtocol.RateTouchParameterId, new HashSet<DeviceParameterId>()
                                                        { SpacemapOscProtocol.RateParameterId } }
        };

        #endregion
    }
}
