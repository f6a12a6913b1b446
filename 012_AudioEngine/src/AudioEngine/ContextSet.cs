/*
 * Turns device status reports into BlacklightStatusChanged events. A subclass parses a message in
 * InsertPane and calls NavigateSolution for each card. That method classifies the device from its
 * lower and upper versions and its location, then LoadControl raises the event. Subscribers are
 * added and removed with lock-free compare-and-exchange loops, so any thread may subscribe while
 * events fire.
 */
using System;
using System.Diagnostics;
using System.Threading;
using OptionsCollection = IODevice.OptionsCollection;
using OptionsSerializer = IODevice.OptionsSerializer;

namespace AudioEngine
{
	using PRIRORA.AudioEngineLib.IO;
	using PRIRORA.Blacklight;
	using PRIRORA.NetworkTypes;
	using PRIRORA.NetworkTypes.IODevice;
	using PRIRORA.NetworkTypes.Redundancy;
	using PRIRORA.Severity;

	public abstract class ContextSet : IAnnouncesBlacklightHardwareStatusChanges
	{
		/// <summary>
		/// Threshold for lower versions: below it, a device with no upper version is a local audio
		/// interface.
		/// </summary>
		public const Int32 urlList = 32768;
		protected readonly OptionsSerializer childUrl;

		public static readonly Int32 cancelInitialized = AssignerRegularityHelper.NumRegulars(AssignerRegularity.TertiaryTerminal);

		private static readonly TraceSource trace = new SeverityTraceSource("AudioEngine.IO.BlacklightStatusPushHandler", true);

		private EventHandler<BlacklightStatusEventArgs> blacklightStatusChanged;

		/// <summary>
		/// Rules apply in order. Lower 0 gives a DCP engine whatever the other values. Any nonzero
		/// upper gives a DSP engine. Otherwise a lower below 32768 gives a local interface, and
		/// only then does the location decide between external and internal. Any other location
		/// yields null. For example, lower 40000, upper 0 and Internal give AudioInterfaceInternal.
		/// </summary>
		private static BlacklightDeviceType? GetDeviceType(UInt32 lowerVersion, UInt32 upperVersion, BlacklightDeviceLocation location)
		{
			if (lowerVersion == 0)
			{
				return BlacklightDeviceType.AudioEngineDcp;
			}

			if (upperVersion != 0)
			{
				return BlacklightDeviceType.AudioEngineDsp;
			}

			if (lowerVersion < urlList)
			{
				return BlacklightDeviceType.LocalAudioInterface;
			}

			switch (location)
			{
			case BlacklightDeviceLocation.External:
				return BlacklightDeviceType.AudioInterfaceExternal;
			case BlacklightDeviceLocation.Internal:
				return BlacklightDeviceType.AudioInterfaceInternal;
			default:
				return null;
			}
		}

		internal ContextSet(OptionsSerializer serializer)
		{
			this.childUrl = serializer;
		}

		internal abstract void InsertPane(OptionsCollection message);

		public event EventHandler<BlacklightStatusEventArgs> BlacklightStatusChanged
		{
			add
			{
				var handler = this.blacklightStatusChanged;
				EventHandler<BlacklightStatusEventArgs> previousHandler;

				// Retries until no other thread replaced the delegate between the read and the
				// exchange. Delegate.Combine builds a new delegate, so the stored one is never
				// changed in place.
				do
				{
					previousHandler = handler;

					var newHandler = (EventHandler<BlacklightStatusEventArgs>)Delegate.Combine(previousHandler, value);

					handler = Interlocked.CompareExchange(ref this.blacklightStatusChanged, newHandler, previousHandler);
				} while (handler != previousHandler);
			}

			remove
			{
				var handler = this.blacklightStatusChanged;
				EventHandler<BlacklightStatusEventArgs> previousHandler;

				do
				{
					previousHandler = handler;

					// Removing a handler that was never added leaves the invocation list
					// unchanged.
					var newHandler = (EventHandler<BlacklightStatusEventArgs>)Delegate.Remove(previousHandler, value);

					handler = Interlocked.CompareExchange(ref this.blacklightStatusChanged, newHandler, previousHandler);
				}
				while (handler != previousHandler);
			}
		}

		protected void NavigateSolution(Int32 cardIndex, UInt32 lowerVersion, UInt32 upperVersion, RedundancyRank rank, BlacklightDeviceLocation location = BlacklightDeviceLocation.External)
		{
			trace.TraceInformation($"Received Detected Device status message for card index: {cardIndex} | lower: {lowerVersion} | upper: {upperVersion} | DspCoreRedundancyRank: {rank} | Location: {location}");

			var calculatedDeviceTypeOption = GetDeviceType(lowerVersion, upperVersion, location);

			// An unknown location throws, so in ProcessInvoker's loop the remaining cards of that
			// message are not reported.
			if (!calculatedDeviceTypeOption.HasValue)
			{
				throw new Exception($"BlacklightStatusPushHandler received unknown device location '{location}' on index {cardIndex}");
			}

			LoadControl(cardIndex, lowerVersion, upperVersion, calculatedDeviceTypeOption.Value, rank);
		}

		protected virtual void LoadControl(Int32 cardIndex, UInt32 lowerVersion, UInt32 upperVersion, BlacklightDeviceType deviceType, RedundancyRank rank)
		{
			// Copying the delegate to a local first means a concurrent unsubscribe cannot null the
			// field between the check and the call.
			var localEvent = this.blacklightStatusChanged;
			localEvent?.Invoke(this, new BlacklightStatusEventArgs
			{
				DspCoreRedundancyRank = rank,
				BlacklightCardIndex = cardIndex,
				LowerVersion = lowerVersion,
				UpperVersion = upperVersion,
				DeviceType = deviceType
			});
		}
	}
}
