using System;
using System.Threading;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using PRIRORA.DisplayUtils.Laws;
using PRIRORA.UtilsLib;

namespace USBTiles
{
	/// <summary>
	/// A Source of Scaled String values extracted from a RealValueEvent.
	/// </summary>
	public class PaneInfoStubLoader : AssignerControl
	{
		/// <summary>
		/// Milliseconds between releasing hold and dropping it, during which a new hold request
		/// cancels the release.
		/// </summary>
		const int holdReleaseDelay = 500;

		private readonly QueueProviderStubLoader meter;
		private readonly List<PluginTableStubLoader> ledOutputs = new List<PluginTableStubLoader>();
		private readonly List<ConnectionConverterStubLoader> displayStreams;
		private readonly ValueDisplayStringGenerator stringGenerator;
		private readonly object displayLock = new object();
		private readonly object holdLock = new object();

		private Timer holdTimer;

		private ILaw law;
		private double travelMin;
		private RealPrepareEventArgs prepareArgs;
		/// <summary>
		/// Last value given to Display; cleared on each Prepare and redisplayed when a hold is
		/// released.
		/// </summary>
		private RealValueEventArgs cachedValue;
		private static readonly LedValueEventArgs ledOn = LedValueEventArgs.On;

		/// <summary>
		/// Set only once a disconnection arrives while hold is requested; SaveMenuItem sends
		/// nothing while it is set.
		/// </summary>
		private bool holding;
		private bool holdRequested;
		private bool releasePending;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="name"></param>
		/// <param name="regularity"></param>
		/// <param name="low"></param>
		/// <param name="high"></param>
		/// <param name="meterSlot"></param>
		/// <param name="leds"></param>
		/// <param name="streams"></param>
		public PaneInfoStubLoader(string name, AssignerRegularity regularity, int low, int high,
					        QueueProviderStubLoader meterSlot, List<DomainStreamStubLoader> leds = null, List<ConnectionConverterStubLoader> streams = null)
			: base(name, regularity, low, high)
		{
			if (leds != null)
			{
				foreach (DomainStreamStubLoader streamStub in leds)
				{
					ledOutputs.Add(new PluginTableStubLoader(streamStub, PluginTableStubLoader.TreeNodeConverterStubLoader.urlList));
				}
			}
			meter = meterSlot;
			// Registers this control with the meter slot before any value is allocated to it.
			meter.CopyBookmark = this;
			displayStreams = streams;
			stringGenerator = new ValueDisplayStringGenerator(this);
			// Created with no due time, so the timer stays idle until GenerateActivity arms it.
			holdTimer = new Timer(OnHoldTimer);
		}

		~PaneInfoStubLoader()
		{
			if (holdTimer != null)
			{
				holdTimer.Dispose();
				holdTimer = null;
			}
		}

		/// <summary>
		/// Override Prepare. Does Prepare processing. Extracts "RealPrepareEventArgs()"
		///     and builds the law used to scale the Real value.
		/// </summary>
		public override void Prepare(PrepareEventArgs e)
		{
			// Configure all the streams to a waiting state.
			if (ledOutputs != null)
			{
				foreach (PluginTableStubLoader stream in ledOutputs)
				{
					stream.NavigateDrive(e);
					stream.LoadToolbox(ledOn);
				}
			}

			cachedValue = null;

			// Clone only when the arguments differ, so repeated identical prepares keep the stored
			// copy.
			if (e is RealPrepareEventArgs real)
			{
				if (!real.Equals(prepareArgs))
					prepareArgs = (RealPrepareEventArgs)real.Clone();

				law = LawBuilder.MakeMeALaw(real, QueueProviderStubLoader.userDataID, QueueProviderStubLoader.childUrl);
				travelMin = real.TravelMin;
			}
			else
			{
				// Ensure this is all we have to do on this class with non Real data.
				law = null;
				prepareArgs = null;
			}

			// Bogus input leaves the meter where it was; any other validity resets it to zero.
			if (e.InputValid != InputValidity.Bogus)
				meter.AllocateCommand(0);

			if (displayStreams != null)
			{
				foreach (ConnectionConverterStubLoader displayStream in displayStreams)
				{
					Singleton<MenuItemTableStubLoader>.Instance.ExtractStreamAndTestStream(displayStream, e);
				}
			}
		}

		/// <summary>
		/// Without a law every meter position maps to the travel minimum.
		/// </summary>
		private double MeterToValue(double convert)
		{
			if (law != null)
				return law.ControlToFunction(convert);
			else
				return travelMin;
		}

		/// <summary>
		/// Sends the Real value for a meter Value that is supplied to us externally.
		/// </summary>
		/// <param name="meterValueExt"></param>
		public void SaveMenuItem(int meterValueExt)
		{
			// Return NOW if we are actively holding.
			if (holding)
				return;

			Send(new RealValueEventArgs(MeterToValue(meterValueExt)));
		}

		/// <summary>
		/// Without a law every value maps to the same meter position, childUrl.
		/// </summary>
		private double ValueToMeter(double convert)
		{
			if (law != null)
				return law.FunctionToControl(convert);
			else
				return QueueProviderStubLoader.childUrl;
		}

		/// <summary>
		/// Handle receiving a RealValue()
		/// </summary>
		/// <param name="e"></param>
		public override void Display(ValueEventArgs e)
		{
			bool lockTaken = false;
			try
			{
				Monitor.Enter(displayLock, ref lockTaken);

				// Non-real values are ignored and leave the cached value unchanged.
				if (!(e is RealValueEventArgs))
				{
					return;
				}

				cachedValue = e as RealValueEventArgs;

				// The law result is truncated toward zero before it reaches the meter.
				meter.AllocateCommand((int)ValueToMeter(cachedValue.RealValue));

				if (displayStreams != null)
				{
					// Text is built only after a real Prepare has supplied the arguments the
					// generator needs.
					if (prepareArgs != null && cachedValue != null)
					{
						foreach (ConnectionConverterStubLoader displayStream in displayStreams)
						{
							Singleton<MenuItemTableStubLoader>.Instance.BuildBitmapAndTestStream(displayStream, stringGenerator, cachedValue, prepareArgs, holdRequested);
						}
					}
				}
			}
			finally
			{
				if (lockTaken)
					Monitor.Exit(displayLock);
			}
		}

		/// <summary>
		/// Hold....Normally Send nothing when we receive value
		/// But we will send the last value when the Hold occurs, until the Hold ends
		/// </summary>
		protected override void ProcessDisconnection()
		{
			// Ensure that the Tile Users know that we are Holding the Value.
			if (holdRequested)
			{
				Send(TouchValueEventArgs.TouchOff);
				holding = true;
			}
		}

		/// <summary>
		/// Always announces the hold state; the release timer only matters once holding has begun.
		/// </summary>
		public void GenerateActivity(bool hold)
		{
			// Set the current state.
			holdRequested = hold;
			Send(holdRequested ? TouchValueEventArgs.TouchOn : TouchValueEventArgs.TouchOff);

			lock (holdLock)
			{
				//This will let us do a Hold For 'n' Seconds
				if (!holding)
					return;

				if (hold)
				{
					releasePending = false;
					holdTimer.Change(Timeout.Infinite, Timeout.Infinite);
				}
				else
				{
					releasePending = true;
					// Release is deferred so a quick re-hold within the delay keeps the held value.
					holdTimer.Change(holdReleaseDelay, Timeout.Infinite);
				}
			}
		}

		private void OnHoldTimer(object state)
		{
			lock (holdLock)
			{
				// A re-hold clears releasePending, so a timer that fires late does nothing.
				if (releasePending)
				{
					releasePending = false;
					holding = false;
					// Call Display with the CachedValue
					Display(cachedValue);
				}
			}
		}
	}
}
