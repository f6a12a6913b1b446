using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IOCard
{
	#region Class RensaviaInputPair

	/// <summary>
	/// Card RENSAVIA input pair.
	/// </summary>
	/// <remarks>
	/// Custom derived from <see cref="PRIRORA.IOCard.CardIO{PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings}"/>.
	/// </remarks>
	internal class RensaviaInputPair : PRIRORA.IOCard.CardIO<PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings>
	{
		#region Enumerations
		private enum DeviceParameters
		{
			SrcEnabled,
			LockStatus
		}
		#endregion // Enumerations

		#region Private Fields

		// Dictionary of device parameters; changes notified to listeners.
		private readonly Dictionary<DeviceParameters, PRIRORA.IODevice.Parameter.DeviceParameter> _deviceParameters;

		#endregion // Private Fields

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="RensaviaInputPair"/> class.
		/// </summary>
		/// <param name="indexOnCard">
		/// The index on card.
		/// </param>
		/// <param name="card">
		/// The card to which this board belongs.
		/// </param>
		/// <param name="deviceParameters">
		/// The device parameters.  These must be enumerated in the same order as
		/// indicated by <see cref="RensaviaInputPair.DeviceParameters"/>.
		/// </param>
		private RensaviaInputPair(int indexOnCard, PRIRORA.IODevice.DeviceIO card, Dictionary<DeviceParameters, PRIRORA.IODevice.Parameter.DeviceParameter> deviceParameters)
			: base(indexOnCard, card, deviceParameters.Values.ToArray())
		{
			// The field has to be set before ResolveControl, because the SrcSwitch and LockStatus
			// getters read from this dictionary.
			_deviceParameters = deviceParameters;
			ResolveControl();
		}
		#endregion Constructors

		#region Public Properties
		/// <summary>
		/// Gets the SRC switch parameter.
		/// </summary>
		/// <value>
		/// The SRC switch parameter.
		/// </value>
		internal PRIRORA.IODevice.Parameter.DeviceParameter<bool> SrcSwitch
		{
			// The as cast gives null if the parameter is not a DeviceParameter<bool>. Callers here
			// dereference it without checking for null.
			get { return _deviceParameters[DeviceParameters.SrcEnabled] as PRIRORA.IODevice.Parameter.DeviceParameter<bool>; }
		}
		/// <summary>
		/// Gets the lock status parameter.
		/// </summary>
		/// <value>
		/// The lock status parameter.
		/// </value>
		internal PRIRORA.IODevice.Parameter.DeviceParameter<bool> LockStatus
		{
			get { return _deviceParameters[DeviceParameters.LockStatus] as PRIRORA.IODevice.Parameter.DeviceParameter<bool>; }
		}
		/// <summary>
		/// Gets the settings for the indexed audio input pair.  Assumes that each setting has a valid value.
		/// </summary>
		/// <value>
		/// The settings.
		/// </value>
		public override PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings Settings
		{
			get
			{
				// After disposal this returns null instead of reading parameters that may already
				// be released.
				return Disposed ? null : new PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings
				{
					SrcEnabled = SrcSwitch.FormattedValue,
					LockStatus = LockStatus.FormattedValue
				};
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
			LockStatus.ValueUpdated += ReportLockStatusChange;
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
		public override bool ApplySettings(PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings settings)
		{
			if (Disposed)
				return false;

			if (settings == null)
				return false;

			// Only the SRC field is applied. Lock status is reported by the card and is never set
			// from the settings.
			if (settings.FieldIsSet(PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings.Fields.Src))
				SrcSwitch.RequestSet(settings.SrcEnabled);

			return true;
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
		private static Dictionary<DeviceParameters, PRIRORA.IODevice.Memory.WordInMemory> GenerateParameters(PRIRORA.IOCard.CardDriver card)
		{
			// The two boolean arguments differ between the two words: SrcEnabled passes true,
			// false and LockStatus passes false, true.
			return new Dictionary<DeviceParameters, PRIRORA.IODevice.Memory.WordInMemory>
			{
				{
					DeviceParameters.SrcEnabled,
					card.AddClient(DeviceParameters.SrcEnabled.ToString(),
						Route.RensaviaInputs,
						true,
						false)
				},
				{
					DeviceParameters.LockStatus,
					card.AddClient(DeviceParameters.LockStatus.ToString(),
						Route.LockStatuses,
						false,
						true)
				}
            };
		}
	
		/// <summary>
		/// Builds one RensaviaInputPair per element of ios, and the array index becomes the index on the
		/// card. Each memory word is added to the card layouts once, before any pair attaches to
		/// it. If ios is empty, the words are still registered but no pairs are returned.
		/// </summary>
		internal static RensaviaInputPair[] Create(PRIRORA.IOCard.CardDriver card, PRIRORA.IODevice.DeviceIO[] ios)
		{
			var dictionaries = GenerateParameters(card);
			card.AddToMemoryLayouts(dictionaries.Values);
			return ios.Select((io, i) =>
			{
				// Takes slot i of every memory word, so each pair reads its own element from the
				// shared card memory.
				var deviceParameters = dictionaries.AttachComponent(i);
				return new RensaviaInputPair(i, io, deviceParameters);
			}).ToArray();
		}
		#endregion // Class Methods

		#region Event Handlers
		private void EnableSrc(object sender, PRIRORA.SolraLor.ParameterValueUpdatedEventArgs<bool> e)
		{
			// ReSharper disable once UseObjectOrCollectionInitializer
			PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings settingUpdate = new PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings();
			// Only the changed field is set, so listeners get a partial settings object that
			// carries just this one field.
			settingUpdate.SrcEnabled = e.Value;
			SettingChanged(settingUpdate);
		}

		private void ReportLockStatusChange(object sender, PRIRORA.SolraLor.ParameterValueUpdatedEventArgs<bool> e)
		{
			// ReSharper disable once UseObjectOrCollectionInitializer
			PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings settingUpdate = new PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings();
			// Only the lock status field is filled in, so listeners get just this change.
			settingUpdate.LockStatus = e.Value;
			SettingChanged(settingUpdate);
		} 
		#endregion // Event Handlers
    }
	#endregion // Class RensaviaInputPair
}
