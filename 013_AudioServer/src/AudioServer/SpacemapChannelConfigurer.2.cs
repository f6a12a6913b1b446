/*
 * Controls which Spacemap OSC channel parameters accept input. The constructor sets up range
 * converters for rate and spread and creates four touch sites that share OnTouchChanged. It also
 * subscribes to Spacemap device arrival and to changes in the context's ContextOptions functions.
 * Touch sites add or remove their mapped parameters in touchedParameters, and any tracked change
 * calls ProcessingBlock.ReplaceStream. CloseProject then derives each parameter's input validity
 * from that set and from whether the trajectory and Spacemap A/B names are assigned.
 * RegisterHandlers and DeregisterHandlers attach the four touch sites to, or detach them from, a
 * device channel through the ImageSet singleton.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.OscControl.Assigner.Spacemap;
using PRIRORA.UtilsLib;
using RDisplayOption = PRIRORA.NetworkTypes.DisplayAs;

namespace AudioServer
{
    internal class SpacemapChannelConfigurer : OscChannelConfigurer
    {
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("SpacemapChannelConfigurer", SourceLevels.Warning);

        /// <summary>
        /// Parameters whose input is blocked while the given touch parameter is on.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, HashSet<DeviceParameterId>> touchedParameterMap = new Dictionary
            <DeviceParameterId, HashSet<DeviceParameterId>>
        {
            { SpacemapOscProtocol.XyTouchParameterId, new HashSet<DeviceParameterId>
                { SpacemapOscProtocol.XPositionParameterId, SpacemapOscProtocol.YPositionParameterId } },
            { SpacemapOscProtocol.CrossfadeTouchParameterId, new HashSet<DeviceParameterId>
                { SpacemapOscProtocol.CrossFadeParameterId } },
            { SpacemapOscProtocol.SpreadTouchParameterId, new HashSet<DeviceParameterId>
                { SpacemapOscProtocol.SpreadParameterId } },
            { SpacemapOscProtocol.RateTouchParameterId, new HashSet<DeviceParameterId>
                { SpacemapOscProtocol.RateParameterId } }
        };
        /// <summary>
        /// CloseProject compares slot names against this text; a match means the slot is empty.
        /// </summary>
        private const string UnassignedName = "(unassigned)";
        /// <summary>
        /// Union of parameters blocked by touch sites that are currently on; the capacity of 5
        /// matches the mapped parameters, two for XY plus one each for crossfade, spread and rate.
        /// </summary>
        private readonly HashSet<DeviceParameterId> touchedParameters = new HashSet<DeviceParameterId>(5);
        /// <summary>
        /// One site per touch parameter; each is keyed by the same parameter ID used in
        /// touchedParameterMap.
        /// </summary>
        private readonly ProcessSite xyTouchSite;
        private readonly ProcessSite crossfadeTouchSite;
        private readonly ProcessSite spreadTouchSite;
        private readonly ProcessSite rateTouchSite;

        private readonly ResourceInfo resourceInfo;

        public SpacemapChannelConfigurer(ToolbarContext context)
            : base(context)
        {
            int rateChannel = StreamProvider.ChangeCommand(OscDeviceType.AudioDevice,
                                                           SpacemapOscProtocol.RateParameterId);

            // Rate values on the rate channel are converted over a range of -10 to 10.
            new RealFunctionRangeConverter("SpacemapRateConverter", "RealOscFunction",
                                           ProcessingBlock.Regularity, ProcessingBlock.Regular, rateChannel,
                                           -10d, 10d, RDisplayOption.OscFloatRight2p);

            int spreadChannel = StreamProvider.ChangeCommand(OscDeviceType.AudioDevice,
                                                             SpacemapOscProtocol.SpreadParameterId);

            // Spread values on the spread channel are converted over a range of 0 to 100.
            new RealFunctionRangeConverter("SpacemapSpreadConverter", "RealOscFunction",
                                           ProcessingBlock.Regularity, ProcessingBlock.Regular, spreadChannel,
                                           0d, 100d, RDisplayOption.OscFloatPercent2);

            this.xyTouchSite = new ProcessSite(SpacemapOscProtocol.XyTouchParameterId);
            this.crossfadeTouchSite = new ProcessSite(SpacemapOscProtocol.CrossfadeTouchParameterId);
            this.spreadTouchSite = new ProcessSite(SpacemapOscProtocol.SpreadTouchParameterId);
            this.rateTouchSite = new ProcessSite(SpacemapOscProtocol.RateTouchParameterId);
            // All four sites share one handler, which tells them apart by the site's
            // DeviceParameterId.
            this.xyTouchSite.categoryMap += this.OnTouchChanged;
            this.crossfadeTouchSite.categoryMap += this.OnTouchChanged;
            this.spreadTouchSite.categoryMap += this.OnTouchChanged;
            this.rateTouchSite.categoryMap += this.OnTouchChanged;

            // The device may arrive after construction; OnSpacemapDeviceAdded swaps it in and
            // re-registers handlers.
            Singleton<SpacemapInstanceManager>.Instance
                .SpacemapDeviceAdded += this.OnSpacemapDeviceAdded;

            foreach (GenericFunction function in context.AllGenericFunctions)
            {
                ContextOptions options = function as ContextOptions;

                if (options != null)
                {
                    // A change to any ContextOptions function in the context also triggers
                    // ProcessingBlock.ReplaceStream.
                    options.versionDisposed += this.OnGenericFunctionChanged;
                }
            }

            this.resourceInfo = new ResourceInfo(
                    context.Regularity,
                    context.Regular);
        }
        /// <summary>
        /// A channel of -1 means there is no valid channel, and no handlers are registered or
        /// removed for it.
        /// </summary>
        private void OnSpacemapDeviceAdded(object sender,
                                           EventArgs e)
        {
            int oscChannel;
            ProcessingBlock.SearchPath(out oscChannel);

            if (this.Device != null && oscChannel != -1)
            {
                // Detaches the touch sites from the old device before Device is replaced, using
                // the old device explicitly.
                this.DeregisterHandlers(this.Device, oscChannel);
            }

            // Device is replaced even when the channel is -1, so a later RegisterHandlers call can
            // use it.
            this.Device = Singleton<SpacemapInstanceManager>
                          .Instance.SpacemapDevice;

            if (oscChannel != -1)
            {
                this.RegisterHandlers(oscChannel);
            }
        }

        private void OnTouchChanged(object sender,
                                    EventArgs e)
        {
            ProcessSite site = sender as
                                    ProcessSite;

            // Senders that are not ProcessSite, or sites missing from the map, are ignored.
            if (site != null && touchedParameterMap.TryGetValue(site.DeviceParameterId,
                                                 out HashSet<DeviceParameterId> parameters))
            {
                // The mapped sets are disjoint, so releasing one touch never unblocks parameters
                // held by another.
                if (site.CurrentBoolValue)
                {
                    foreach (DeviceParameterId parameter in parameters)
                    {
                        this.touchedParameters.Add(parameter);
                    }
                }
                else
                {
                    foreach (DeviceParameterId parameter in parameters)
                    {
                        this.touchedParameters.Remove(parameter);
                    }
                }

                // ReplaceStream runs only after a change on a mapped site.
                ProcessingBlock.ReplaceStream();
            }
        }

        private void OnGenericFunctionChanged(object sender,
                                              EventArgs e)
        {
            ProcessingBlock.ReplaceStream();
        }

        /// <summary>
        /// Rules in order: input is Invalid if neither Spacemap is assigned or the parameter is
        /// touched. Otherwise crossfade is Invalid when exactly one Spacemap is assigned, and
        /// trajectory status and rate are Invalid when no trajectory is assigned. Everything else
        /// is Connected. Example: with A assigned, B unassigned, nothing touched and a trajectory
        /// assigned, only crossfade becomes Invalid.
        /// </summary>
        internal override void CloseProject(AssignerFunction function,
                                             DeviceParameterId parameterId)
        {
            // Each slot's name is read from its channel; a slot counts as assigned when its name
            // is anything but the unassigned text.
            bool trajectoryAssigned = !ProcessingBlock.ExtractDomain(StreamProvider
                                             .ChangeCommand(OscDeviceType.AudioDevice,
                                                            SpacemapOscProtocol
                                                                .TrajectoryNameParameterId))
                                   .Equals(UnassignedName);

            bool spacemapAAssigned = !ProcessingBlock.ExtractDomain(StreamProvider
                                             .ChangeCommand(OscDeviceType.AudioDevice,
                                                            SpacemapOscProtocol
                                                        .SpacemapANameParameterId))
                                  .Equals(UnassignedName);

            bool spacemapBAssigned = !ProcessingBlock.ExtractDomain(StreamProvider
                                            .ChangeCommand(OscDeviceType.AudioDevice,
                                                           SpacemapOscProtocol
                                                       .SpacemapBNameParameterId))
                                 .Equals(UnassignedName);

            // On bools, != is true when exactly one side is true.
            bool onlyOneAssigned = spacemapAAssigned != spacemapBAssigned;    // Xor
            bool noneAssigned = !spacemapAAssigned && !spacemapBAssigned;

            InputValidity inputValidity = InputValidity.Connected;

            // Touching or having no Spacemap overrides every other rule.
            if (noneAssigned || this.touchedParameters.Contains(parameterId))
            {
                inputValidity = InputValidity.Invalid;
            }
            else
            {
                if (onlyOneAssigned
                    && parameterId.Equals(SpacemapOscProtocol
                                        .CrossFadeParameterId))
                {
                    inputValidity = InputValidity.Invalid;
                }

                if (!trajectoryAssigned)
                {
                    if (parameterId.Equals(SpacemapOscProtocol.TrajectoryStatusParameterId)
                        || parameterId.Equals(SpacemapOscProtocol.RateParameterId))
                    {
                        inputValidity = InputValidity.Invalid;
                    }
                }
            }

            function.SetInputValidity(inputValidity, true);
            // Output validity is always Connected, whatever the input rules decide.
            function.SetOutputValidity(OutputValidity.Connected, true);
        }

        protected override void ResendValues()
        {
            // No action required here.
        }

        /// <summary>
        /// Both guards must pass; otherwise nothing is attached. callerName only appears in the log
        /// message.
        /// </summary>
        protected override void RegisterHandlers(int oscChannelNumber,
                                                 string callerName = "")
        {
            if (this.Device == null)
            {
                Log.TraceEvent(TraceEventType.Verbose, 0,
                               "Not registering handlers: Spacemap device hasn't been registered yet.");
                return;
            }

            if (oscChannelNumber == -1)
            {
                Log.TraceEvent(TraceEventType.Verbose, 0,
                               "Not registering handlers: not a valid OSC channel.");
                return;
            }

            Log.TraceEvent(TraceEventType.Information, 0,
                           string.Format("Registering handlers for {0}, channel {1}",
                                         callerName, oscChannelNumber));

            // Each of the four touch sites is enabled on the current Device at the given channel.
            Singleton<ImageSet>
                .Instance.EnableStub(this.xyTouchSite, OscDeviceType.AudioDevice,
                                     Device, oscChannelNumber);
            Singleton<ImageSet>
                .Instance.EnableStub(this.crossfadeTouchSite, OscDeviceType.AudioDevice,
                                     Device, oscChannelNumber);
            Singleton<ImageSet>
                .Instance.EnableStub(this.spreadTouchSite, OscDeviceType.AudioDevice,
                                     Device, oscChannelNumber);
            Singleton<ImageSet>
                .Instance.EnableStub(this.rateTouchSite, OscDeviceType.AudioDevice,
                                     Device, oscChannelNumber);
        }

        /// <summary>
        /// Uses the device passed in rather than Device, so a caller can detach from a device it is
        /// about to replace.
        /// </summary>
        protected override void DeregisterHandlers(TranslatingOscDevice oscDevice,
                                                   int oscChannelNumber,
                                                   string callerName = "")
        {
            if (oscDevice == null)
            {
                Log.TraceEvent(TraceEventType.Verbose, 0,
                               "Not de-registering handlers: Spacemap device hasn't " +
                               "been registered yet.");
                return;
            }

            if (oscChannelNumber == -1)
            {
                Log.TraceEvent(TraceEventType.Verbose, 0,
                               "Not de-registering handlers: not a valid OSC channel.");
                return;
            }

            Log.TraceEvent(TraceEventType.Information, 0,
                           string.Format("De-registering handlers for {0}, channel {1}",
                                         callerName, oscChannelNumber));

            // Mirrors RegisterHandlers, calling ChangePage for the same four sites.
            Singleton<ImageSet>
                .Instance.ChangePage(this.xyTouchSite, OscDeviceType.AudioDevice,
                                  oscDevice, oscChannelNumber);
            Singleton<ImageSet>
                .Instance.ChangePage(this.crossfadeTouchSite, OscDeviceType.AudioDevice,
                                    oscDevice, oscChannelNumber);
            Singleton<ImageSet>
                .Instance.ChangePage(this.spreadTouchSite, OscDeviceType.AudioDevice,
                                 oscDevice, oscChannelNumber);
            Singleton<ImageSet>
                .Instance.ChangePage(this.rateTouchSite, OscDeviceType.AudioDevice,
                                      oscDevice, oscChannelNumber);
        }
    }
}
