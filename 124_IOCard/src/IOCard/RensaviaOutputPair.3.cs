using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using static PRIRORA.NetworkTypes.IODevice.RensaviaOutputPairSettings;

namespace PRIRORA.IOCard
{
    #region Class RensaviaOutputPair

    /// <summary>
    /// Card RENSAVIA output pair.
    /// </summary>
    /// <remarks>
    /// Custom derived from <see cref="CardIO{RensaviaOutputPairSettings}"/>.
    /// </remarks>
    internal class RensaviaOutputPair : CardIO<RensaviaOutputPairSettings>
	{
		#region Enumerations
		private enum DeviceParameters
		{
			SrcEnabled,
			Clock,
			RateSelection
		} 
		#endregion // Enumerations

		#region Private Fields

		// Dictionary of device parameters; changes notified to listeners.
		private readonly Dictionary<DeviceParameters, DeviceParameter> _deviceParameters;

		// Gates changes.
		private ClockFollower _clockFollower;

		#region Trace
		private static readonly SeverityTraceSource _trace = new SeverityTraceSource("IOCard.RensaviaOutputPair");
		#endregion // Trace
		#endregion // Private Fields

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="RensaviaOutputPair"/> class.
		/// </summary>
		/// <param name="indexOnCard">
		/// The index on card.
		/// </param>
		/// <param name="card">
		/// The card to which this board belongs.
		/// </param>
		/// <param name="deviceParameters">
		/// The device parameters.  These must be enumerated in the same order as
		/// indicated by <see cref="DeviceParameters"/>.
		/// </param>
		private RensaviaOutputPair(int indexOnCard, DeviceIO card, Dictionary<DeviceParameters, DeviceParameter> deviceParameters)
			: base(indexOnCard, card, deviceParameters.Values.ToArray())
		{
			_deviceParameters = deviceParameters;
			ResolveControl();
			// The clock follower is created last. It reads SrcSwitch, ClockSelect and
			// RateSelection, and those need _deviceParameters to be assigned already.
			_clockFollower = new ClockFollower(this);
		}
		#endregion // Constructors

		#region Public Properties
		/// <summary>
		/// Gets the SRC switch parameter.
		/// </summary>
		/// <value>
		/// The SRC switch parameter.
		/// </value>
		internal DeviceParameter<bool> SrcSwitch
		{
			get { return _deviceParameters[DeviceParameters.SrcEnabled] as DeviceParameter<bool>; }
		}
		/// <summary>
		/// Gets the clock switch parameter.
		/// </summary>
		/// <value>
		/// The clock switch parameter.
		/// </value>
		internal DeviceParameter<bool> ClockSelect
		{
			get { return _deviceParameters[DeviceParameters.Clock] as DeviceParameter<bool>; }
		}
		/// <summary>
		/// Gets the rate selection parameter.
		/// </summary>
		/// <value>
		/// The rate selection parameter.
		/// </value>
		internal DeviceParameter<Rate> RateSelection
		{
			get { return _deviceParameters[DeviceParameters.RateSelection] as DeviceParameter<Rate>; }
		}
        /// <summary>
        /// Gets the settings for the indexed audio output pair.  Assumes that each setting has a valid value.
        /// </summary>
        /// <value>
        /// The settings.
        /// </value>
        public override RensaviaOutputPairSettings Settings
        {
            get
            {
                if (Disposed)
                    return null;

                var returnValue = new RensaviaOutputPairSettings
                {
                    SrcEnabled = SrcSwitch.FormattedValue,
                    Clock = ClockSelect.FormattedValue.ToClockSelect(),
                    RateSelection = RateSelection.FormattedValue
                };

				_trace.TraceEvent(TraceEventType.Verbose, 0, "{0}.get_Settings returning \"{1}\"", this, returnValue);

				return returnValue;
            }
        }
        #endregion // Public Properties

        #region Private Methods
        /// <summary>
        /// Registers desired parameter(s) with anticipated listener(s).
        /// </summary>
        private void ResolveControl()
		{
			SrcSwitch.ValueUpdated += EnableSrc;
			ClockSelect.ValueUpdated += SetClock;
			RateSelection.ValueUpdated += ChangeRate;
		}

		#endregion // Private Methods

		#region Public Methods
		/// <summary>
		/// Applies the settings to the device.
		/// </summary>
		/// <param name="settings">
		/// The settings.
		/// </param>
		/// <returns>
		/// <c>true</c> if successful, else <c>false</c>.
		/// </returns>
		public override bool ApplySettings(RensaviaOutputPairSettings settings)
		{
			_trace.TraceEvent(TraceEventType.Start, 0, "{0}.ApplySettings({1})", this, settings);

			try
			{
				if (Disposed)
					return false;

				if (settings == null)
					return false;

				// Each field is applied only if it is set. If Src and Clock are both set,
				// SrcSwitch is requested first, so a clock request is made after the follower has
				// reacted to any SRC update that fires during that call.
				if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.Src))
					SrcSwitch.RequestSet(settings.SrcEnabled);

				if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.Clock))
					ClockSelect.RequestSet(settings.Clock.ToBool());

				if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.Rate))
					RateSelection.RequestSet(settings.RateSelection);

				return true;
			}
			finally
			{
				_trace.TraceEvent(TraceEventType.Stop, 0, "{0}.ApplySettings({1})", this, settings);
			}
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String" /> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return $"RensaviaOutputPair [i: {IndexOnCard}] [SRC in: {SrcSwitch.FormattedValue}] [clock: {ClockSelect.FormattedValue}] [rate: {RateSelection.FormattedValue}]";
		} 
		#endregion // Public Methods

		#region Class Methods
		/// <summary>
		/// Generate dictionary of settable properties backed by memory addresses.
		/// </summary>
		/// <param name="card">
		/// The card.
		/// </param>
		/// <returns>
		/// Dictionary of memory elements.
		/// </returns>
		private static Dictionary<DeviceParameters, WordInMemory> GenerateParameters(CardDriver card)
		{
			// The rate is backed by list memory with Rate._48k as its default. Src and Clock are
			// plain client words.
			return new Dictionary<DeviceParameters, WordInMemory>
			{
				{
					DeviceParameters.SrcEnabled,
					card.AddClient(DeviceParameters.SrcEnabled.ToString(),
						Route.RensaviaOutputs,
						true,
						false)
				},
				{
					DeviceParameters.Clock,
					card.AddClient(DeviceParameters.Clock.ToString(),
						Route.ClockSelects,
						false,
						false)
				},
				{
					DeviceParameters.RateSelection,
					card.ListMemory(DeviceParameters.RateSelection.ToString(),
						Route.RateSelections,
						Rate._48k)
				}
			};
		}

		/// <summary>
		/// Builds one output pair per element of ios, with the index taken from the position in the
		/// array. The memory layouts are registered once for the whole card.
		/// </summary>
		internal static RensaviaOutputPair[] Create(CardDriver card, DeviceIO[] ios)
		{
			var dictionaries = GenerateParameters(card);
			card.AddToMemoryLayouts(dictionaries.Values);
			return ios.Select((io, i) =>
			{
				var deviceParameters = dictionaries.AttachComponent(i);
				return new RensaviaOutputPair(i, io, deviceParameters);
			}).ToArray();
		}
		#endregion // Class Methods

		#region Event Handlers
		private void EnableSrc(object sender, ParameterValueUpdatedEventArgs<bool> e)
		{
			// ReSharper disable once UseObjectOrCollectionInitializer
			RensaviaOutputPairSettings settingUpdate = new RensaviaOutputPairSettings();
			settingUpdate.SrcEnabled = e.Value;
			SettingChanged(settingUpdate);
		}

		private void SetClock(object sender, ParameterValueUpdatedEventArgs<bool> e)
		{
			// ReSharper disable once UseObjectOrCollectionInitializer
			RensaviaOutputPairSettings settingUpdate = new RensaviaOutputPairSettings();
			// The clock update is converted from bool to ClockSelection so listeners see the same
			// type that Settings reports.
			settingUpdate.Clock = e.Value.ToClockSelect();
			SettingChanged(settingUpdate);
		}

		private void ChangeRate(object sender, ParameterValueUpdatedEventArgs<Rate> e)
		{
			// ReSharper disable once UseObjectOrCollectionInitializer
			RensaviaOutputPairSettings settingUpdate = new RensaviaOutputPairSettings();
			settingUpdate.RateSelection = e.Value;
			SettingChanged(settingUpdate);
		}
		#endregion // Event Handlers

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				// When called from a finalizer, the follower is not touched, because it may
				// already be finalized.
				if (!disposing)
					return;

				// Release our clock follower.
				var clockFollower = _clockFollower;
				// On a second Dispose the field is already null, so the method returns early. The
				// finally block still disposes the base.
				if (clockFollower == null)
					return;  // Nothing to do...

				clockFollower.Dispose();
				_clockFollower = null;
			}
			finally
			{
				// This runs in finally, so the base is disposed even if releasing the follower
				// throws or returns early.
				base.Dispose(disposing);
			}
		}
    }
	#endregion // Class RensaviaOutputPair

    #region Class ClockFollower

	/// <summary>
	/// Helps us implement master/slave behavior on an output.  Basically, we'll keep this
	/// thing around for garbage collection in the same way, say, a timer thread would.
	/// </summary>
	/// <remarks>
	/// Custom-implemented <see cref="IDisposable"/>.
	/// </remarks>
	internal class ClockFollower : IDisposable
	{
		/// <summary>
		/// While SRC is off the output runs on LocalMaster, and the rate is held at 48k as an
		/// unused placeholder value.
		/// </summary>
		public const ClockSelection MasterClockValue = ClockSelection.LocalMaster;
		public const Rate UnusedRateValue = Rate._48k;

		// We need to track these values.
		private ClockSelection _lastClockSelectionReceived;
		/// <summary>
		/// Both values default to the first enum member and _48k until SRC is switched off once.
		/// Switching SRC on before that restores those defaults.
		/// </summary>
		private Rate _lastRateValue;

		private DeviceParameter<bool> _clockParameter;
		private DeviceParameter<Rate> _rateParameter;
		private DeviceParameter<bool> _srcParameter;

		/// <summary>
		/// Initializes a new instance of the <see cref="ClockFollower"/> class.
		/// </summary>
		/// <param name="child">The child RENSAVIA output pair whose behavior we'll keep an eye on.</param>
		public ClockFollower(RensaviaOutputPair child)
		{
			var childSrcParameter = child.SrcSwitch;
			ClockSelectionParameter = child.ClockSelect;
			RateParameter = child.RateSelection;
			// The follower subscribes only to the SRC switch. The subscription is removed on
			// Dispose.
			_srcParameter = childSrcParameter;
			childSrcParameter.ValueUpdated += AttendToSrcValue;
		}

		private DeviceParameter<bool> ClockSelectionParameter
		{
			get { return _clockParameter; }
			set { _clockParameter = value; }
		}

		private DeviceParameter<Rate> RateParameter
		{
			get { return _rateParameter; }
			set { _rateParameter = value; }
		}

		private void AttendToSrcValue(object sender, ParameterValueEventArgs<bool> firstUpdate)
		{
			EnactInternalMode(firstUpdate.Value);
		}

		private void EnactInternalMode(bool internalMode)
		{
			var clockParameter = ClockSelectionParameter;
			var rateParameter = RateParameter;

			// After Dispose both parameters are null, so later SRC updates are ignored.
			if ((clockParameter == null) || (rateParameter == null))
				return;

			// If the SRC switch is on, we run on our own clock and rate selection;
			// we want to re-grab whatever we were using before we followed the master.
			if (internalMode)
			{
				// Enable our clock selector.
				clockParameter.IsEnabled = true;
				// SRC on means the pair uses its own clock. The control is enabled before the
				// value saved when SRC was last turned off is restored.
				clockParameter.RequestSet(_lastClockSelectionReceived.ToBool());

				// Enable our rate selector.
				rateParameter.IsEnabled = true;
				rateParameter.RequestSet(_lastRateValue);
			}
			else
			{
				// We want to followed the master - hardware we've set as our master clock.
				_lastClockSelectionReceived = clockParameter.FormattedValue.ToClockSelect();

				// Set the new clock selection and disable clock selection devices.
				clockParameter.RequestSet(MasterClockValue.ToBool());
				// The control is disabled only after the master value has been requested, so the
				// request is made while it is still enabled.
				clockParameter.IsEnabled = false;

				// Set aside our anticipated value...
				_lastRateValue = rateParameter.FormattedValue;
				// Set the unused rate selection and disable rate selection devices.
				rateParameter.RequestSet(UnusedRateValue);
				// Example: if the rate was 96k when SRC turned off, 96k is saved, 48k is written,
				// and 96k comes back when SRC turns on.
				rateParameter.IsEnabled = false;
			}
		}

		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the
		/// <see cref="ClockFollower"/> is reclaimed by garbage collection.
		/// </summary>
		~ClockFollower()
		{
			DisposeInternal(false);
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			DisposeInternal(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The SRC subscription is removed and the references are cleared here. There is no unmanaged
		/// state, so the finalizer path does nothing.
		/// </summary>
		private void DisposeInternal(bool disposing)
		{
			if (disposing)
			{
				var srcParameter = _srcParameter;
				if (srcParameter != null)
				{
					srcParameter.ValueUpdated -= AttendToSrcValue;
					_srcParameter = null;
				}
				ClockSelectionParameter = null;
				RateParameter = null;
			}
		}
    }
	#endregion Class ClockFollower
}
