using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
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
	/// <summary>
	/// Specialization of the OscChannelConfigurer class for Spacemap units.
	/// </summary>
	internal class DriveSite : OscChannelConfigurer
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("SpacemapChannelConfigurer", SourceLevels.Warning);

		/// <summary>
		/// Parameters affected by each touch parameter.
		/// </summary>
		private static readonly Dictionary<DeviceParameterId, HashSet<DeviceParameterId>> touchedParameters = new Dictionary<DeviceParameterId, HashSet<DeviceParameterId>>
		{
			{ SpacemapOscProtocol.XyTouchParameterId, new HashSet<DeviceParameterId> { SpacemapOscProtocol.XPositionParameterId, SpacemapOscProtocol.YPositionParameterId } },
			{ SpacemapOscProtocol.CrossfadeTouchParameterId, new HashSet<DeviceParameterId> { SpacemapOscProtocol.CrossFadeParameterId } },
			{ SpacemapOscProtocol.SpreadTouchParameterId, new HashSet<DeviceParameterId> { SpacemapOscProtocol.SpreadParameterId } },
			{ SpacemapOscProtocol.RateTouchParameterId, new HashSet<DeviceParameterId> { SpacemapOscProtocol.RateParameterId } }
		};

		/// <summary>
		/// Normalised positions of the display ranges for rate control.
		/// </summary>
		private static readonly double[] rateNormalizedRange = new[] { 0.0, 1.0 / 3.0, 2.0 / 3.0, 1.0 };

		/// <summary>
		/// Display ranges for rate control.
		/// </summary>
		private static readonly double[] rateDisplayRange = { -10.0, -1.0, 1.0, 10.0 };

		/// <summary>
		/// Name reported when there is no assignment to a trajectory/space.
		/// </summary>
		private const string UnassignedName = "(unassigned)";

		private readonly ToolboxProvider xyTouch;

		private readonly ToolboxProvider crossfadeTouch;

		private readonly ToolboxProvider spreadTouch;

		private readonly ToolboxProvider rateTouch;

		/// <summary>
		/// Parameters whose on-screen control is currently being touched; their inputs are disabled.
		/// </summary>
		private readonly HashSet<DeviceParameterId> disabledParameters = new HashSet<DeviceParameterId>(5);

		private readonly SpacemapTrajectoryStatusAssigner assemblySet;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="console">Console configuration.</param>
		public DriveSite(DockingPaneDesigner console) : base(console)
		{
			// RATE:
			// Actuator that scales from Spacemap exploding range to 0-100% linear range.
			int rateFunctionNumber = PartitionProvider.SortVector(OscDeviceType.Spacemap, SpacemapOscProtocol.RateParameterId);
			// Rate uses a piecewise-linear map across four breakpoints. Normalised 0, 1/3, 2/3 and
			// 1 display as -10, -1, 1 and 10, so the middle third covers only -1 to 1 and each
			// outer third covers nine units. The two arrays must stay the same length and in
			// ascending order.
			new RealFunctionRangeConverter("SpacemapRateConverter", "RealOscFunction", ProcessingBlock.Regularity, ProcessingBlock.Regular, rateFunctionNumber, DisplayAs.DisplayAsReal, rateNormalizedRange, rateDisplayRange, false, false, false);

			// SPREAD:
			// Actuator that scales from Spacemap exploding range to 0-100% logarithmic range.
			int spreadFunctionNumber = PartitionProvider.SortVector(OscDeviceType.Spacemap, SpacemapOscProtocol.SpreadParameterId);
			// Spread is shown as 0 to 100 percent on a logarithmic scale rather than linearly.
			new RealFunctionRangeConverter("SpacemapSpreadConverter", "RealOscFunction", ProcessingBlock.Regularity, ProcessingBlock.Regular, spreadFunctionNumber, 0.0, 100.0, DisplayAs.DisplayAsPercent, ScaleType.Logarithmic);

			// Actuator for Spacemap commands.
			xyTouch = new ToolboxProvider(SpacemapOscProtocol.XyTouchParameterId);
			crossfadeTouch = new ToolboxProvider(SpacemapOscProtocol.CrossfadeTouchParameterId);
			spreadTouch = new ToolboxProvider(SpacemapOscProtocol.SpreadTouchParameterId);
			rateTouch = new ToolboxProvider(SpacemapOscProtocol.RateTouchParameterId);
			// All four touch actuators share one handler, which tells them apart by the
			// DeviceParameterId of the sender.
			xyTouch.currentNames += OnTouchChanged;
			crossfadeTouch.currentNames += OnTouchChanged;
			spreadTouch.currentNames += OnTouchChanged;
			rateTouch.currentNames += OnTouchChanged;

			Singleton<SpacemapInstanceManager>.Instance.SpacemapDeviceAdded += OnSpacemapDeviceAdded;

			// Only SolutionLayout functions that already exist when this object is constructed are
			// subscribed. Any added later will not trigger a redraw.
			foreach (GenericFunction genericFunction in console.AllGenericFunctions)
			{
				if (genericFunction is ToolbarDesigner path)
				{
					path.lastNames += OnPathReceived;
				}
			}

			assemblySet = new SpacemapTrajectoryStatusAssigner(console.Regularity, console.Regular);
		}

		private void OnSpacemapDeviceAdded(object sender, EventArgs e)
		{
			// A channel number of 0 means there is no valid OSC channel, so registration is
			// skipped in both calls below.
			ProcessingBlock.PublishAction(out int oscChannelNumber);

			if (Device != null && oscChannelNumber != 0)
			{
				// Handlers are removed from the old device before Device is replaced. After
				// reassignment, the old device can no longer be reached for deregistration.
				DeregisterHandlers(Device, oscChannelNumber, "");
			}

			Device = Singleton<SpacemapInstanceManager>.Instance.SpacemapDevice;

			if (oscChannelNumber != 0)
			{
				RegisterHandlers(oscChannelNumber, "");
			}
		}

		private void OnTouchChanged(object sender, EventArgs e)
		{
			// Senders that are not in touchedParameters are ignored, and no redraw happens for
			// them.
			if (sender is ToolboxProvider touch && touchedParameters.TryGetValue(touch.DeviceParameterId, out var parameters))
			{
				if (touch.CurrentBoolValue)
				{
					foreach (DeviceParameterId parameterId in parameters)
					{
						// Adding is a set operation, so a repeated touch-on has no effect. A
						// release removes all the mapped parameters even if other touches might
						// still want them disabled.
						disabledParameters.Add(parameterId);
					}
				}
				else
				{
					foreach (var parameterId in parameters)
					{
						disabledParameters.Remove(parameterId);
					}
				}

				// A redraw is requested so that ToggleControl is run again with the updated
				// disabled set.
				ProcessingBlock.SelectEmulator();
			}
		}

		private void OnPathReceived(object sender, EventArgs e)
		{
			ProcessingBlock.SelectEmulator();
		}

		/// <summary>
		/// Creates the Spacemap configurer for the block and registers it, when the block's regularity uses the Spacemap channel layout and Spacemap is valid for it.
		/// </summary>
		/// <param name="processingBlock">The OSC processing block.</param>
		internal static void CreateIfApplicable(DockingPaneDesigner processingBlock)
		{
			AssignerRegularity regularity = processingBlock.Regularity;

			// Only the channel layout gets this configurer.
			if (PartitionProvider.DisposeGroup(OscDeviceType.Spacemap, regularity) != WindowLayout.keywords)
				return;

			if (Singleton<OscDeviceAvailabilityByPathRegularityFunctions>.Instance.DeviceTypeIsValidForPathRegularity(OscDeviceType.Spacemap, regularity))
			{
				processingBlock.FindSolution(OscDeviceType.Spacemap, new DriveSite(processingBlock));
			}
		}

		/// <summary>
		/// Disables/enables an assigner function depending on whether a path and layout has been received from Spacemap, to avoid users being able to activate user-defined control until a path/layout has been received.
		/// </summary>
		/// <param name="assignerFunction">Assigner function to be disabled/enabled.</param>
		/// <param name="parameterId">OSC parameter ID being handled.</param>
		internal override void ExtractSolution(AssignerFunction assignerFunction, DeviceParameterId parameterId)
		{
			// A null parameter means the control has no mapping. Both its input and output are
			// disabled, and the space checks below are skipped.
			if (parameterId == null)
			{
				assignerFunction.SetInputValidity(InputValidity.InputInvalid);
				assignerFunction.SetOutputValidity(OutputValidity.OutputInvalid);
				return;
			}
			
			// A name counts as available when it differs from UnassignedName. An empty or other
			// placeholder string still counts as available.
			var pathAvailable = !ProcessingBlock.FindProject(PartitionProvider.SortVector(OscDeviceType.Spacemap, SpacemapOscProtocol.TrajectoryNameParameterId)).Equals(UnassignedName);
			var aAvailable = !ProcessingBlock.FindProject(PartitionProvider.SortVector(OscDeviceType.Spacemap, SpacemapOscProtocol.SpacemapANameParameterId)).Equals(UnassignedName);
			var bAvailable = !ProcessingBlock.FindProject(PartitionProvider.SortVector(OscDeviceType.Spacemap, SpacemapOscProtocol.SpacemapBNameParameterId)).Equals(UnassignedName);

			// This is true when exactly one of A or B is assigned. When neither is assigned,
			// noSpace is true instead, and that case disables every parameter first.
			var onlyOneSpace = aAvailable != bAvailable;
			var noSpace = !aAvailable && !bAvailable;

			var inputValidity = InputValidity.InputValid;
			
			// Disable parameters whose corresponding on-screen control are disabled.
			if (noSpace || disabledParameters.Contains(parameterId))
			{
				inputValidity = InputValidity.InputInvalid;
			}
			else
			{
				// Crossfade needs both spaces A and B.
				if (onlyOneSpace && parameterId.Equals(SpacemapOscProtocol.CrossFadeParameterId))
				{
					inputValidity = InputValidity.InputInvalid;
				}

				// Disable trajectory status if a path is not available.
				if (!pathAvailable)
				{
					// Rate drives movement along the trajectory, so it is disabled together with
					// trajectory status when no path is assigned.
					if (parameterId.Equals(SpacemapOscProtocol.TrajectoryStatusParameterId) || parameterId.Equals(SpacemapOscProtocol.RateParameterId))
					{
						inputValidity = InputValidity.InputInvalid;
					}
				}
			}
			
			assignerFunction.SetInputValidity(inputValidity);
			// Output validity always stays Normal on this path, so feedback to the displays
			// continues even while input is disabled.
			assignerFunction.SetOutputValidity(OutputValidity.OutputValid);
		}

		/// <summary>
		/// This override is intentionally left empty, so this configurer does nothing when values
		/// are resent.
		/// </summary>
		protected override void ResendValues() { }

		/// <summary>
		/// Register handlers for all OSC parameters being handled by this class for a given Spacemap OSC channel number, if possible.
		/// </summary>
		/// <param name="oscChannelNumber">OSC channel number to register handlers for the specified OSC device and OSC channel number for.</param>
		/// <param name="callerName">Name of the caller, in case we need to log a warning.</param>
		/// <remarks>
		/// This method must be called from the UI thread because we need to start and stop the automated sending of some OSC parameters ourselves
		/// via the DeviceManager, which can only be accessed from the UI thread.
		/// </remarks>
		protected override void RegisterHandlers(int oscChannelNumber, string callerName = "")
		{
			if (Device == null)
			{
				trace.TraceEvent(TraceEventType.Verbose, 0, "Not registering handlers: Spacemap device hasn't been registered yet.");
				return;
			}

			if (oscChannelNumber == 0)
			{
				trace.TraceEvent(TraceEventType.Verbose, 0, "Not registering handlers: not a valid OSC channel.");
				return;
			}

			trace.TraceEvent(TraceEventType.Information, 0, string.Format("Registering handlers for {0}, channel {1}", callerName, oscChannelNumber));

			// Registration for each touch actuator goes through UnregisterSelection on the options
			// singleton. Deregistration below uses HideServer with the same arguments, so both
			// must be kept in step when actuators are added.
			Singleton<OscHandlerRegistry>.Instance.RegisterHandler(xyTouch, OscDeviceType.Spacemap, Device, oscChannelNumber);
			Singleton<OscHandlerRegistry>.Instance.RegisterHandler(crossfadeTouch, OscDeviceType.Spacemap, Device, oscChannelNumber);
			Singleton<OscHandlerRegistry>.Instance.RegisterHandler(spreadTouch, OscDeviceType.Spacemap, Device, oscChannelNumber);
			Singleton<OscHandlerRegistry>.Instance.RegisterHandler(rateTouch, OscDeviceType.Spacemap, Device, oscChannelNumber);
		}

		/// <summary>
		/// Deregister handlers for all OSC parameters being handled by this class.
		/// </summary>
		/// <param name="oscDevice">Spacemap device to deregister handlers for.</param>
		/// <param name="oscChannelNumber">OSC channel number to deregister handlers for.</param>
		/// <param name="callerName">Name of the caller, in case we need to log a warning.</param>
		protected override void DeregisterHandlers(TranslatingOscDevice oscDevice, int oscChannelNumber, string callerName = "")
		{
			if (oscDevice == null)
			{
				trace.TraceEvent(TraceEventType.Verbose, 0, "Not de-registering handlers: Spacemap device hasn't been registered yet.");
				return;
			}

			if (oscChannelNumber == 0)
			{
				trace.TraceEvent(TraceEventType.Verbose, 0, "Not de-registering handlers: not a valid OSC channel.");
				return;
			}

			trace.TraceEvent(TraceEventType.Information, 0, string.Format("De-registering handlers for {0}, channel {1}", callerName, oscChannelNumber));

			// The device passed in is used rather than Device, because the caller may already have
			// replaced Device.
			Singleton<OscHandlerRegistry>.Instance.DeregisterHandler(xyTouch, OscDeviceType.Spacemap, oscDevice, oscChannelNumber);
			Singleton<OscHandlerRegistry>.Instance.DeregisterHandler(crossfadeTouch, OscDeviceType.Spacemap, oscDevice, oscChannelNumber);
			Singleton<OscHandlerRegistry>.Instance.DeregisterHandler(spreadTouch, OscDeviceType.Spacemap, oscDevice, oscChannelNumber);
			Singleton<OscHandlerRegistry>.Instance.DeregisterHandler(rateTouch, OscDeviceType.Spacemap, oscDevice, oscChannelNumber);
		}
	}
}
