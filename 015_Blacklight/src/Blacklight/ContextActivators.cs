/*
 * Three shared, exported handlers each take one BlacklightDeviceType (None, Line or Twin) and set
 * the MADI port drivers reached through a PrimaryBlacklightPortDriver when that device type is
 * configured or detected on a port. Every path that changes ports first refreshes their fitted
 * states, then sets redundancy and the IsActive flag on each port and logs the result. The Line
 * and Twin paths then call MakeIoUnavailable. ActivatorSet.PublishLine picks a PageContext
 * subclass from a TdmScheme and a sample rate, and an options flag decides which set of choices
 * applies.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
	[Export(typeof(PRIRORA.Blacklight.IHandlesBlacklightDeviceType))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class EditorContext : PRIRORA.Blacklight.IHandlesBlacklightDeviceType
	{
		/// <summary>
		/// A None device only affects ports on detection, because HandleConfigurationOnPort is
		/// empty, so configuring it leaves the ports as they were.
		/// </summary>
		public BlacklightDeviceType HandledDeviceType => BlacklightDeviceType.None;

		public string MadiPortLabel => string.Empty;

		public void HandleConfigurationOnPort(PRIRORA.Blacklight.PrimaryBlacklightPortDriver blacklightPortDriver)
		{
		}

		public void HandleDetectionOnPort(PRIRORA.Blacklight.PrimaryBlacklightPortDriver blacklightPortDriver)
		{
			blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as no device", this);

			var madiOnBlacklightDriver = blacklightPortDriver.MadiOnBlacklight;
			madiOnBlacklightDriver.RefreshAllMadiPortIsFittedStates();

			// Secondary ports are turned off before the primaries are reset, and they get no
			// redundancy call of their own.
			foreach (var secondaryMadiPortDriver in madiOnBlacklightDriver.SecondaryMadiPorts)
			{
				secondaryMadiPortDriver.IsActive = false;
				blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", secondaryMadiPortDriver, secondaryMadiPortDriver.Redundancy);
			}

			foreach (var primaryMadiPortDriver in madiOnBlacklightDriver.PrimaryMadiPortDrivers)
			{
				// Primaries go back to Master with both flags false and stay inactive. The Line
				// handler differs only in passing null as the last argument and in switching the
				// primaries on.
				primaryMadiPortDriver.ConfigureRedundancy(RedundancyScheme.Master, false, false);
				primaryMadiPortDriver.IsActive = false;
				blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", primaryMadiPortDriver, primaryMadiPortDriver.Redundancy);
			}
		}
	}

	[Export(typeof(PRIRORA.Blacklight.IHandlesBlacklightDeviceType))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class EditorSettings : PRIRORA.Blacklight.IHandlesBlacklightDeviceType
	{
		public BlacklightDeviceType HandledDeviceType => BlacklightDeviceType.Line;

		public string MadiPortLabel => string.Empty;

		public void HandleConfigurationOnPort(PRIRORA.Blacklight.PrimaryBlacklightPortDriver blacklightPortDriver)
		{
			blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as single device", this);

			// Configuration and detection both run the same PublishLine, so a configured single
			// device and a detected one end in the same port state.
			PublishLine(blacklightPortDriver);
		}

		public void HandleDetectionOnPort(PRIRORA.Blacklight.PrimaryBlacklightPortDriver blacklightPortDriver)
		{
			blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Detected \"{0}\" as single device", this);

			PublishLine(blacklightPortDriver);
		}

		void PublishLine(PRIRORA.Blacklight.PrimaryBlacklightPortDriver outputCollection)
		{
			var madiOnBlacklightDriver = outputCollection.MadiOnBlacklight;
			madiOnBlacklightDriver.RefreshAllMadiPortIsFittedStates();

			foreach (var secondaryMadiPortDriver in madiOnBlacklightDriver.SecondaryMadiPorts)
			{
				secondaryMadiPortDriver.IsActive = false;
				outputCollection.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", secondaryMadiPortDriver, secondaryMadiPortDriver.Redundancy);
			}

			foreach (var primaryMadiPortDriver in madiOnBlacklightDriver.PrimaryMadiPortDrivers)
			{
				// The last argument is null here but false in the None handler. Only the primaries
				// are active after this loop.
				primaryMadiPortDriver.ConfigureRedundancy(RedundancyScheme.Master, false, null);
				primaryMadiPortDriver.IsActive = true;
				outputCollection.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", primaryMadiPortDriver, primaryMadiPortDriver.Redundancy);
			}

			// I/O is made unavailable only after every port has its new state. The None handler
			// does not make this call.
			madiOnBlacklightDriver.MakeIoUnavailable();

		}
	}

	[Export(typeof(PRIRORA.Blacklight.IHandlesBlacklightDeviceType))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class SymbolInvoker : PRIRORA.Blacklight.IHandlesBlacklightDeviceType
	{
		public BlacklightDeviceType HandledDeviceType => BlacklightDeviceType.Twin;

		public string MadiPortLabel => string.Empty;

		public void HandleConfigurationOnPort(PRIRORA.Blacklight.PrimaryBlacklightPortDriver blacklightPortDriver)
		{
			blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as twin device", this);

			PublishLine(blacklightPortDriver);
		}

		public void HandleDetectionOnPort(PRIRORA.Blacklight.PrimaryBlacklightPortDriver blacklightPortDriver)
		{
			blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Detected \"{0}\" as twin device", this);

			PublishLine(blacklightPortDriver);
		}

		void PublishLine(PRIRORA.Blacklight.PrimaryBlacklightPortDriver outputCollection)
		{
			var madiOnBlacklightDriver = outputCollection.MadiOnBlacklight;
			madiOnBlacklightDriver.RefreshAllMadiPortIsFittedStates();

			// Twin goes through MadiPorts as one collection instead of splitting primaries from
			// secondaries. It makes every port an active Peer with both flags true.
			foreach (var madiPortDriver in madiOnBlacklightDriver.MadiPorts)
			{
				madiPortDriver.ConfigureRedundancy(RedundancyScheme.Peer, true, true);
				madiPortDriver.IsActive = true;
				outputCollection.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} redundancy is now {1}", madiPortDriver, madiPortDriver.Redundancy);
			}

			madiOnBlacklightDriver.MakeIoUnavailable();

		}
	}

	/// <summary>
	/// Disposable base for the objects that ActivatorSet.PublishLine returns.
	/// </summary>
	internal abstract class PageContext : PRIRORA.UtilsLib.DisposableObject
	{
		public abstract void DisconnectFunctionAndPublishLine(IEnumerable<MadiConnector> outputCollection);
	}

	static class ActivatorSet
	{
		/// <summary>
		/// With CanLockToMadiOverBlacklight set, None gives a QueueToken, Mips192over2 gives a File
		/// built from the sample rate, and any other scheme throws. With the flag clear, None gives
		/// null and every other scheme gives a ViewSet, so childWrapper is used only on that path.
		/// A missing sample rate becomes its type's default through GetValueOrDefault. Callers must
		/// handle a null result.
		/// </summary>
		public static PageContext PublishLine(TdmScheme outputCollection, int childWrapper, PRIRORA.IODevice.SampleRateStatus previousLine)
		{
			if (Options.Options.CanLockToMadiOverBlacklight)
			{
				switch (outputCollection)
				{
					case TdmScheme.None:
						return new QueueToken();
					case TdmScheme.Mips192over2:
						return new File(previousLine.SampleRate.GetValueOrDefault());
					default:
						throw new System.ArgumentException("Unexpected TdmScheme.");
				}
			}

			switch (outputCollection)
			{
				case TdmScheme.None:
					return null;
				default:
					return new ViewSet(childWrapper, previousLine.SampleRate.GetValueOrDefault());
			}
		}
	}
}
