/*
 * Configures a processing block's OSC channel for the L-ISA device. It builds left and right pan
 * range converters, a link mode function, a desk link function and one more function, and routes
 * every outgoing value through SendToDevice to the current device on the subscribed channel. When
 * LisaInstanceManager reports a new device, the handlers for the three functions move from the old
 * device to the new one through OscHandlerRegistry, and their values are resent so the device
 * answers. Registration is skipped while there is no device or the channel is 0. Instances come
 * only from CreateIfApplicable, which checks the layout and device availability first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner;
using PRIRORA.OscControl.Assigner.LISA;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	internal class LisaChannelConfigurer : OscChannelConfigurer
	{
		private static readonly SeverityTraceSource
			traceSource = new SeverityTraceSource("LisaChannelConfigurer", SourceLevels.Warning);

		/// <summary>
		/// Scale handed to PartitionProvider.QuoteActivity for each of the four pan parameter ids
		/// in the static constructor.
		/// </summary>
		private const double
			LisaPanScale = 0.384;

		/// <summary>
		/// Both pan range converters span -PanRange to +PanRange, that is -36.03 to 36.03, on a
		/// linear scale.
		/// </summary>
		private const double
			PanRange = 36.03;

		/// <summary>
		/// Right-side channel and mix ids. ExtractSolution branches on membership of this set, and
		/// other classes read it through LisaRightParameterIds.
		/// </summary>
		private static readonly HashSet<DeviceParameterId>
			rightParameterIds = new HashSet<DeviceParameterId>
			{
				LisaOscProtocol.SetChanRightPanReal,
				LisaOscProtocol.SetChanRightWidthReal,
				LisaOscProtocol.SetChanRightDistanceReal,
				LisaOscProtocol.SetChanRightElevationReal,
				LisaOscProtocol.SetChanRightAuxSendReal,
				LisaOscProtocol.SetMixRightPanReal,
				LisaOscProtocol.SetMixRightWidthReal,
				LisaOscProtocol.SetMixRightDistanceReal,
				LisaOscProtocol.SetMixRightElevationReal,
				LisaOscProtocol.SetMixRightAuxSendReal
			};

		/// <summary>
		/// Its current boolean is what IsLinkMode reports, and ExtractSolution consults that value.
		/// </summary>
		private readonly SolutionManager
			linkModeFunction;

		/// <summary>
		/// While this is on, an L-ISA device change makes HandleDeviceChanged call two further
		/// methods on this function.
		/// </summary>
		private readonly PluginInfo
			deskLinkFunction;

		private readonly MethodSettings
			lisaFunction;

		/// <summary>
		/// Runs once, before the first instance is made, and covers channel pan, channel right pan,
		/// mix pan and mix right pan.
		/// </summary>
		static LisaChannelConfigurer()
		{
			PartitionProvider.QuoteActivity(
				OscDeviceType.Lisa,
				LisaOscProtocol.SetChanPanReal,
				LisaPanScale);

			PartitionProvider.QuoteActivity(
				OscDeviceType.Lisa,
				LisaOscProtocol.SetChanRightPanReal,
				LisaPanScale);

			PartitionProvider.QuoteActivity(
				OscDeviceType.Lisa,
				LisaOscProtocol.SetMixPanReal,
				LisaPanScale);

			PartitionProvider.QuoteActivity(
				OscDeviceType.Lisa,
				LisaOscProtocol.SetMixRightPanReal,
				LisaPanScale);
		}

		/// <summary>
		///     Configurer for OSC channels that have an L-ISA riding them.
		/// </summary>
		/// <param name="processingBlock">The processing block.</param>
		private LisaChannelConfigurer(DockingPaneDesigner processingBlock)
			: base(processingBlock)
		{
			// The indexes looked up for the left and right pan ids feed the two converters below.
			int leftPanIndex = PartitionProvider.SortVector(
				OscDeviceType.Lisa,
				LisaOscProtocol.SetChanPanReal);

			int rightPanIndex = PartitionProvider.SortVector(
				OscDeviceType.Lisa,
				LisaOscProtocol.SetChanRightPanReal);

			// ReSharper disable UnusedVariable
			// Lisa pan range converters
			RealFunctionRangeConverter
				leftLisaPanRangeConverter = new RealFunctionRangeConverter(
					"LeftLisaPanRangeConverter",
					"RealOscFunction",
					ProcessingBlock.Regularity,
					ProcessingBlock.Regular,
					leftPanIndex,
					-PanRange,
					PanRange,
					DisplayAs.DisplayAsPanWidth,
					ScaleType.Linear,
					1.0);

			// Same as the left converter except for its name and the right pan index.
			RealFunctionRangeConverter
				rightLisaPanRangeConverter = new RealFunctionRangeConverter(
					"RightLisaPanRangeConverter",
					"RealOscFunction",
					ProcessingBlock.Regularity,
					ProcessingBlock.Regular,
					rightPanIndex,
					-PanRange,
					PanRange,
					DisplayAs.DisplayAsPanWidth,
					ScaleType.Linear,
					1.0);
			// ReSharper restore UnusedVariable

			linkModeFunction = new SolutionManager(
				"LisaLinkMode",
				ProcessingBlock.Regularity,
				ProcessingBlock.Regular,
				new[] { "Link", "Link Mode" },
				ProcessingBlock,
				SendToDevice);

			deskLinkFunction = new PluginInfo(
				"DeskLink",
				ProcessingBlock.Regularity,
				ProcessingBlock.Regular,
				new[] { "Desk", "DeskLink" },
				ProcessingBlock,
				SendToDevice);

			// Both boolean functions are stored on the block with a cyan LED colour.
			ProcessingBlock.StoreFunction(linkModeFunction, LedColourType.Cyan);
			ProcessingBlock.StoreFunction(deskLinkFunction, LedColourType.Cyan);

			lisaFunction = new MethodSettings(ProcessingBlock, SendToDevice);
			// A settings change resends this function's current value, but OnSettingsChanged does
			// that only once a channel is subscribed.
			lisaFunction.syncObjectCache += OnSettingsChanged;

			// ReSharper disable once HeapView.ObjectAllocation.Evident
			Singleton<LisaInstanceManager>.Instance.LisaDeviceAdded += LisaDeviceRegistered;
		}

		internal static HashSet<DeviceParameterId> LisaRightParameterIds => rightParameterIds;

		private bool IsLinkMode => linkModeFunction.CurrentBoolValue.BoolValue;

		private void OnSettingsChanged(object sender, System.EventArgs e)
		{
			// Channel 0 means no OSC channel is subscribed, so there is nowhere to send.
			if (SubscribedOscChannel == 0)
				return; // OSC channel hasn't been set yet

			lisaFunction.ReSendCurrentValue();
		}

		private void SendToDevice(DeviceParameterId parameterId, object value)
		{
			// With no L-ISA device registered yet, Device is null and the value is dropped.
			Device?.SendMessage(parameterId, value, SubscribedOscChannel);
		}

		/// <summary>
		/// Resends the three functions in the same order used after a device is registered.
		/// </summary>
		protected override void ResendValues()
		{
			deskLinkFunction.ReSendCurrentValue();
			lisaFunction.ReSendCurrentValue();
			linkModeFunction.ReSendCurrentValue();
		}

		/// <summary>
		/// Handles LisaDeviceAdded. The channel is read first so the handlers can be taken off the
		/// old device on that channel before Device is replaced; without that step the old device
		/// would keep the callbacks.
		/// </summary>
		private void LisaDeviceRegistered(object sender, System.EventArgs e)
		{
			// Capture current OSC channel number
			ProcessingBlock.PublishAction(out int oscChannelNumber);

			if (Device != null && oscChannelNumber != 0)
				DeregisterHandlers(Device, oscChannelNumber);

			Device = Singleton<LisaInstanceManager>.Instance.LisaDevice;

			// With channel 0 the new device is stored, but nothing is registered or sent.
			if (oscChannelNumber != 0)
			{
				RegisterHandlers(oscChannelNumber);

				// Send these request to the L-ISA, so it will send us back everything
				deskLinkFunction.ReSendCurrentValue();
				lisaFunction.ReSendCurrentValue();
				linkModeFunction.ReSendCurrentValue();
			}

			// We are ready to output to a new device, remove any existing output
			lisaFunction.UncheckPane();
		}

		protected internal override void HandleDeviceChanged(OscDeviceType deviceType)
		{
			// Only an L-ISA change while desk link is on goes further. Other device types, or desk
			// link being off, return at once.
			if (deviceType != OscDeviceType.Lisa || !deskLinkFunction.CurrentBoolValue.BoolValue)
				return; // We don't care about these device types

			deskLinkFunction.EditDirectory();

			deskLinkFunction.ExitActivity();
		}

		protected override void DeregisterHandlers(
			TranslatingOscDevice oscDevice,
			int oscChannelNumber,
			// ReSharper disable once CompilerServicesCallerMemberNameSmell
			[CallerMemberName] string callerName = "")
		{
			// Both guards only trace and return, so a call before any device exists, or with
			// channel 0, changes nothing.
			if (oscDevice == null)
			{
				traceSource.TraceEvent(
					TraceEventType.Verbose,
					0,
					"Not de-registering handlers: L-ISA device hasn't been registered yet.");

				return; // Can't do anything
			}

			if (oscChannelNumber == 0)
			{
				traceSource.TraceEvent(
					TraceEventType.Verbose,
					0,
					"Not de-registering handlers: not a valid OSC channel.");

				return; // Can't do anything, usually just after a reset
			}

			traceSource.TraceEvent(
				TraceEventType.Information,
				0,
				$"De-registering handlers for {callerName}, channel {oscChannelNumber}");

			// The registry returns early for a function with no stored callbacks, so deregistering
			// one that was never registered does nothing.
			Singleton<OscHandlerRegistry>.Instance.DeregisterHandler(deskLinkFunction, OscDeviceType.Lisa,
				oscDevice, oscChannelNumber);

			Singleton<OscHandlerRegistry>.Instance.DeregisterHandler(linkModeFunction, OscDeviceType.Lisa,
				oscDevice, oscChannelNumber);

			Singleton<OscHandlerRegistry>.Instance.DeregisterHandler(lisaFunction,
				OscDeviceType.Lisa,
				oscDevice,
				oscChannelNumber);
		}

		protected override void RegisterHandlers(
			int oscChannelNumber,
			// ReSharper disable once CompilerServicesCallerMemberNameSmell
			[CallerMemberName] string callerName = "")
		{
			// Checks the configurer's own Device, unlike DeregisterHandlers, which checks the
			// device passed in; that lets the old device be cleaned up after Device has changed.
			if (Device == null)
			{
				traceSource.TraceEvent(
					TraceEventType.Verbose,
					0,
					"Not registering handlers: L-ISA device hasn't been registered yet.");

				return; // Can't do anything
			}

			if (oscChannelNumber == 0)
			{
				traceSource.TraceEvent(
					TraceEventType.Verbose,
					0,
					"Not registering handlers: not a valid OSC channel.");

				return; // Can't do anything, usually just after a reset
			}

			traceSource.TraceEvent(
				TraceEventType.Information,
				0,
				$"Registering handlers for {callerName}, channel {oscChannelNumber}");

			// Registering a function again replaces its stored callbacks in the registry.
			Singleton<OscHandlerRegistry>.Instance.RegisterHandler(
				deskLinkFunction,
				OscDeviceType.Lisa,
				Device,
				oscChannelNumber);

			Singleton<OscHandlerRegistry>.Instance.RegisterHandler(
				linkModeFunction,
				OscDeviceType.Lisa,
				Device,
				oscChannelNumber);

			Singleton<OscHandlerRegistry>.Instance.RegisterHandler(
				lisaFunction,
				OscDeviceType.Lisa,
				Device,
				oscChannelNumber);
		}

		/// <summary>
		/// Sets input and output validity on an assigner function for a parameter id. A null id, or
		/// a block without a format, takes the early path. Otherwise the branch depends on whether
		/// the id is a pan spread id, whether the format has one component and, for right-side ids,
		/// on link mode.
		/// </summary>
		internal override void ExtractSolution(AssignerFunction function, DeviceParameterId parameterId)
		{
			// ReSharper disable once AssignNullToNotNullAttribute
			if (parameterId == null || ProcessingBlock.FormatInfo?.GetFormat() == null)
			{
				// ReSharper disable once PossibleNullReferenceException
				function.SetInputValidity(InputValidity.InputValid, true);
				function.SetOutputValidity(OutputValidity.OutputValid, true);

				return;
			}

			bool
				isPanSpread = parameterId.Equals(LisaOscProtocol.SetChanPanSpreadReal)
				    || parameterId.Equals(LisaOscProtocol.SetMixPanSpreadReal);

			// Mono means the block's format has exactly one component; any other count is treated
			// as not mono.
			bool
				isMono = ProcessingBlock.FormatInfo.GetFormat().NumComponents == 1;

			if (isPanSpread)
			{
				function.SetOutputValidity(OutputValidity.OutputValid, true);

				if (isMono)
					function.SetInputValidity(InputValidity.InputValid, true);
				else
					function.SetInputValidity(
						IsLinkMode ? InputValidity.InputValid : InputValidity.InputValid,
						true);
			}
			else
			{
				// Link mode is tested before mono, so a right-side id in link mode takes the first
				// branch even on a mono format.
				if (LisaRightParameterIds.Contains(parameterId) && IsLinkMode)
				{
					function.SetInputValidity(InputValidity.InputValid, true);
					function.SetOutputValidity(OutputValidity.OutputValid, true);
				}
				else if (LisaRightParameterIds.Contains(parameterId) && isMono)
				{
					function.SetInputValidity(InputValidity.InputValid, true);
					function.SetOutputValidity(OutputValidity.OutputValid, true);
				}
				else
				{
					function.SetInputValidity(InputValidity.InputValid, true);
					function.SetOutputValidity(OutputValidity.OutputValid, true);
				}
			}
		}

		/// <summary>
		/// Example: a layout of activeNames fails the first check and returns without creating
		/// anything. For syncObjectLength or activeKeywords, the availability check must still pass
		/// before the new configurer is handed to FindSolution.
		/// </summary>
		internal static void CreateIfApplicable(DockingPaneDesigner processingBlock)
		{
			AssignerRegularity
				regularity = processingBlock.Regularity;

			WindowLayout
				layout = PartitionProvider.DisposeGroup(OscDeviceType.Lisa, regularity);

			if (layout != WindowLayout.syncObjectLength && layout != WindowLayout.activeKeywords)
				return; // Not something we care about

			if (Singleton<OscDeviceAvailabilityByPathRegularityFunctions>.Instance
				.DeviceTypeIsValidForPathRegularity(
					OscDeviceType.Lisa, regularity))
			{
				processingBlock.FindSolution(OscDeviceType.Lisa,
					new LisaChannelConfigurer(processingBlock));
			}
		}

		/// <summary>
		/// syncObjectLength maps to the channel id and activeKeywords to the mix id; the next two
		/// methods follow the same pattern.
		/// </summary>
		internal static DeviceParameterId GetLisaModeParameterId(WindowLayout layout)
		{
			if (layout.Equals(WindowLayout.activeNames))
				return null; // Link mode/Desk mode isn't part of the L-ISA configuration
			if (layout.Equals(WindowLayout.syncObjectLength))
				return LisaOscProtocol.SetChanLisaModeInt;
			if (layout.Equals(WindowLayout.activeKeywords))
				return LisaOscProtocol.SetMixLisaModeInt;

			return null; // Shouldn't happen
		}

		internal static DeviceParameterId GetStereoParameterId(WindowLayout layout)
		{
			if (layout.Equals(WindowLayout.activeNames))
				return null; // Link mode/Desk mode isn't part of the L-ISA configuration
			if (layout.Equals(WindowLayout.syncObjectLength))
				return LisaOscProtocol.IsChanStereoBitfield;
			if (layout.Equals(WindowLayout.activeKeywords))
				return LisaOscProtocol.IsMixStereoBitfield;

			return null; // Shouldn't happen
		}

		/// <summary>
		/// Unlike the two methods above, activeNames has no branch here and falls through to the
		/// final null.
		/// </summary>
		internal static DeviceParameterId GetSelectionParameterId(WindowLayout layout)
		{
			if (layout.Equals(WindowLayout.syncObjectLength))
				return LisaOscProtocol.SetSelectionToChanNoArgument;
			if (layout.Equals(WindowLayout.activeKeywords))
				return LisaOscProtocol.SetSelectionToMixNoArgument;

			return null; // Shouldn't happen
		}

		/// <summary>
		/// Applies the same validity rules as ExtractSolution.
		/// </summary>
		internal override void ReplaceResource(AssignerFunction function, DeviceParameterId parameterId)
		{
			ExtractSolution(function, parameterId);
		}
	}
}
