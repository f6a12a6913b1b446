namespace PRIRORA.IOCard
{
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IOCard;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using Dac = PRIRORA.IOCard.Dac;



// ReSharper disable once InconsistentNaming
internal class DacIO : CardIO<DacSettings>
{
  
  
	/// <summary>
	/// Each channel owns one gain word in memory, and this dictionary holds its gain and
	/// achieved-gain parameters, so both are disposed with the channel.
	/// </summary>
	private DacIO(Int32 index, [NotNull] DeviceIO deviceIO, [NotNull] NameStringInMemory nameInMemory
	, [NotNull, ItemNotNull] Dictionary<Dac.ParameterId, DeviceParameter> parameters)
		: base(index, deviceIO, parameters.Values.ToArray())
  
  
	{	
		NameInMemory = nameInMemory;
		parametersById = parameters;
		// Subscribing after both fields are assigned means the handlers never see a null name or
		// parameter map.
		SubscribeToParameters();
	}

	
    // ReSharper disable once InconsistentNaming
    public NameStringInMemory NameInMemory
	{
		get
		{
			return nameStringInMemory;
		}

		private set
		{
			nameStringInMemory = value;	
		}
	}

  
  
	[CanBeNull]
  
  
	internal GainDeviceParameter GainParameter
	{
		get
		{
			// Yields null if the stored parameter is not a GainDeviceParameter; callers
			// dereference it without a check.
			return parametersById[Dac.ParameterId.Gain] as GainDeviceParameter;
		}
	}

	
	/*
	This parameter only ever returns the vlue that the card is set to.
	It cannot be used to change the cards gain setting.
	*/
  
  
	[CanBeNull]
  
  
	internal GainDeviceParameter AchievedGainParameter
	{
		get
		{
			return parametersById[Dac.ParameterId.AchievedGain] as GainDeviceParameter;
		}
	}

	// ReSharper disable once ArrangeModifiersOrder
	// ReSharper disable once RedundantOverridenMember
    [NotNull]
      public override DacSettings Settings
      {get {
		// Returns null once disposed, although the property is annotated NotNull.
		if (Disposed) return null;
		
		return new DacSettings
		{
			Name = NameInMemory.Value,
			Gain = GainParameter.FormattedValue
		};
		}}

  
	#region Private Methods

  
	private void SubscribeToParameters()
	{
		NameInMemory.ValueUpdated += OnNameUpdated;
		// ReSharper disable once PossibleNullReferenceException
		GainParameter.ValueUpdated += OnGainUpdated;
	}

  
	#endregion

  
	#region Public Methods

  
    /// <summary>
    /// Applies the supplied device settings if they are not <see langword="null"/>
	/// and <see cref="PRIRORA.IOCard.CardIO.Disposed"/> is not <see langword="true"/>.
    /// <para/>
	/// Returns <see langword="true"/> if the settings were applied. Returns <see langword="false"/> if
    /// the supplied <paramref name="settings"/> are <see langword="null"/>.
	/// <para/>
	/// Settings that are not present are not updated.
    /// </summary>
    public override Boolean ApplySettings(DacSettings settings)
    {
		// A disposed channel refuses all settings, even null ones, and reports them as not
		// applied.
		if (Disposed) return false;
		
    if (settings == null)
    { // no settings
      return false;
    }

    // Only fields flagged as set are pushed, so a partial settings object leaves the other values
    // on the card unchanged.
    if (settings.FieldIsSet(DacSettings.Fields.Name))
    { // update name
		NameInMemory.RequestSet(settings.Name);
    }

	if (settings.FieldIsSet(DacSettings.Fields.Gain))
    { // update gain
		// ReSharper disable once PossibleNullReferenceException
		GainParameter.RequestSet(settings.Gain);
    }

	// True means the requests were issued, not that the card confirmed them.
	return true;
    }

  
  
    /// <summary>
    /// Releases the name memory and the device parameters.
    /// </summary>
    protected override void Dispose(Boolean disposing)
    {
		try
		{
			// Managed resources are released only on the disposing path, and base disposal runs
			// even if releasing them throws.
			if (disposing)
			{ // currently all managed resources are disposed, if there are
				// none then we should instead check if disposing is false, in which case
				// all unmanaged resources should be released.

				// ReSharper disable once JoinNullCheckWithUsage
				{var v = NameInMemory;
					
				if (v != null)
				{ 
					v.Dispose();
					// Clearing the reference makes a second Dispose skip the name memory.
					NameInMemory = null;
				}}
				
				// Disposes both the gain and achieved-gain parameters that came from the gain
				// word.
				parametersById.Values.DisposeAll();
			}
		}
		finally
		{
			base.Dispose(disposing);	
		}
    }

  

  
    /// <summary>
    /// Generates devices corresponding the specified range and returns them as an array.
    /// </summary>
    [NotNull, ItemNotNull]
    public static DacIO[] CreateDevices([NotNull] CardDriver cardDriver, [NotNull, ItemNotNull] DeviceIO[] deviceIOs
		, [NotNull , ItemNotNull] NameStringInMemory[] names)
    {
      // The factory carries the shared driver, names and gain words so that the Select calls can
      // use instance methods with an index.
      var factory = new DeviceFactory();
      factory.cardDriver = cardDriver;
      factory.names = names;
      // the memory is created on the parents thread so adding parameters before the
      // client attaches them means that the creation is done as one
      factory.gainWords = deviceIOs.Select(factory.CreateGainWord).ToArray();

    // All gain words are created and handed to the driver before any channel is built, so every
    // word exists when channels subscribe.
    factory.cardDriver.QuoteMenuItemAndAddCommand(factory.gainWords);
    // The index from Select matches the position in names and gainWords, so all three arrays must
    // be the same length and order as deviceIOs.
    return deviceIOs.Select(factory.CreateDevice).ToArray();
    }

  
    #endregion

  

	// ReSharper disable once TooManyDeclarations
    #region Helper Methods

  

    // ReSharper disable UnusedParameter.Local
    private void OnNameUpdated([NotNull] Object sender, [NotNull] ParameterValueEventArgs<String> e)
    // ReSharper restore UnusedParameter.Local
    {
      // Reports only the changed field, so listeners receive a settings object with just Name set.
      SettingChanged(new DacSettings() { Name = e.Value });
    }

    // ReSharper disable UnusedParameter.Local
    private void OnGainUpdated([NotNull] Object sender, [NotNull] ParameterValueUpdatedEventArgs<Double> e)
    // ReSharper restore UnusedParameter.Local
    {
    // Reports only the gain, leaving the name unset in the notification.
    SettingChanged(new DacSettings() { Gain = e.Value });
    }

  

	#endregion

  
	#region Private Members

  
    // ReSharper disable once JoinDeclarationAndInitializer
    [NotNull]
    private readonly Dictionary<Dac.ParameterId, DeviceParameter> parametersById;
    
    [CanBeNull]
	private NameStringInMemory nameStringInMemory;
  
	#endregion

  
	#region Nested Types

  
	private sealed class DeviceFactory
	{
		[NotNull] public CardDriver cardDriver;
		[NotNull, ItemNotNull] public NameStringInMemory[] names;
		[NotNull, ItemNotNull] public DacGainWordInMemory[] gainWords;

		[NotNull]
		internal DacGainWordInMemory CreateGainWord([NotNull] DeviceIO deviceIO, Int32 index)
		{
			// The index doubles as the channel number, and the cast to UInt16 assumes fewer than
			// 65536 channels.
			return new DacGainWordInMemory(cardDriver, (UInt16) index);
		}

		[NotNull]
		internal DacIO CreateDevice([NotNull] DeviceIO deviceIO, Int32 index)
		{
			// The gain word builds a new dictionary on each access, so every channel gets its own
			// map.
			return new DacIO(index, deviceIO
				, names[index], gainWords[index].ParametersById);
		}
	}

  
	#endregion
}
}
