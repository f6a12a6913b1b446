using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.GpiIO
{
	/// <summary>
	/// Destination of GPI signals.
	/// </summary>
	public sealed class GpiSignalDest : FixedConfigurationIO, IGpiDest
	{
		/// <summary>
		/// Thread synchronization object.
		/// </summary>
		private readonly object syncObject = new object();
	    private readonly int _uid;

		/// <summary>
		/// Initializes a new instance of the <see cref="GpiSignalDest"/> class.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="numLegs">Number of legs.</param>
		public GpiSignalDest(int index, int numLegs) : base(index, numLegs)
		{
			// A leg count of zero is allowed and gives an empty state list.
			PriroraAssert.Assert(numLegs >= 0);
			// The UID must be taken before Register, which keys on it and throws on a duplicate.
			_uid = GpiSignalDestRegistry.Instance.RequestNewUid();

			// Every leg starts as Unknown, so the first Open or Closed report on each leg counts
			// as a change.
			States = CreateInitialStates(numLegs);

			SourceSummer = new GpiSourceSummer();
			SourceSummer.DetectedActivity += OnSourceActivity;
			// Registering last means the registry only sees a fully built dest with its states in
			// place.
			GpiSignalDestRegistry.Instance.Register(this);
		}

		/// <summary>
		/// Creates the initial GPIO states, one per leg, numbered from 1.
		/// </summary>
		/// <param name="count">Number of states to create.</param>
		/// <returns>Collection of initial GPIO states.</returns>
		private static GpioCollection CreateInitialStates(int count)
		{
			return new GpioCollection(
				Enumerable.Range(1, count).Select(
					number => new Gpio(number, Gpio.State.Unknown)
				).ToList()
			);
		}

		/// <inheritdoc />
		public int Uid => _uid;

	    /// <inheritdoc />
		public GpioCollection States { get; private set; }

		/// <inheritdoc />
		public event EventHandler<GpoStatesEventArgs> StatesChanged;

		/// <summary>
		/// Raises the <see cref="StatesChanged"/> event.
		/// </summary>
		/// <param name="args">The states event arguments.</param>
		private void RaiseStatesChanged(GpoStatesEventArgs args)
		{
			StatesChanged?.Invoke(this, args);
		}

		/// <inheritdoc />
		public SourceSummer<IGpiSource, GpiInputEventArgs> SourceSummer { get; private set; }

		/// <summary>
		/// Handles activity detected on a routed source leg.
		/// </summary>
		/// <param name="sender">The source summer.</param>
		/// <param name="e">The leg activity event arguments.</param>
		private void OnSourceActivity(object sender, LegActivityEventArgs<GpiInputEventArgs> e)
		{
			// The lock keeps concurrent source activity from interleaving the copy, update and
			// replace of States.
			lock (syncObject)
			{
				// The update runs on a copy so States is swapped in whole and readers never see a
				// half-updated list.
				var currentStates =
					States.GpioList.ToList();

				// A non-GpiCollection payload becomes null here, which the update does not guard
				// against.
				var messageCollection =
					e.Activity.Data as GpiCollection;

				// Index on 1-based.
				var inputNumber = e.SourceLeg + 1;

				var changedState =
					Extensions.UpdateAtIndexFromActivity(
						currentStates, e.DestLeg, messageCollection, inputNumber
					);

				if (changedState == null)
				{
					return;
				}

				States = new GpioCollection(currentStates);

				// Both events are raised while the lock is held, so handlers run on this thread
				// before the next activity is processed.
				RaiseStatesChanged(new GpoStatesEventArgs(Uid, States));
				RaiseDetectedActivity(new GpiInputEventArgs(new GpiCollection(changedState)));
			}
		}

		/// <inheritdoc />
		public event EventHandler<GpiInputEventArgs> DetectedActivity;

		/// <summary>
		/// Raises the <see cref="DetectedActivity"/> event.
		/// </summary>
		/// <param name="args">The GPI input event arguments.</param>
		private void RaiseDetectedActivity(GpiInputEventArgs args)
		{
			DetectedActivity?.Invoke(this, args);
		}

		/// <inheritdoc />
		string IRoutable.RouteName => $"{Index}";

		/// <inheritdoc />
		RoutingPoint IRoutable.RoutingPoint => RoutingPoint.Dest;

		/// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (!disposing)
				{
					return;
				}

				// Deregistering first unhooks the registry before the summer is torn down.
				GpiSignalDestRegistry.Instance.Deregister(Uid);

				var sourceSummer = SourceSummer;

				if (sourceSummer != null)
				{
					sourceSummer.DetectedActivity -= OnSourceActivity;
					sourceSummer.Dispose();
				}

				SourceSummer = null;
				// Clearing the event drops remaining subscribers so they are not kept alive by
				// this dest.
				StatesChanged = null;
			}
			finally
			{
				// The base disposal runs even if the cleanup above throws.
				base.Dispose(disposing);
			}
		}
	}
}
