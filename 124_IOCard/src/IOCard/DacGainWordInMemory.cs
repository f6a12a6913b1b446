namespace PRIRORA.IOCard
{
using System;
using System.Collections.Generic;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Dac;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using Families = PRIRORA.SolraLor.Parameters.Families;


/// <summary>
/// This memory device handles the automation of updating all of the parameters of
/// of the memory that it inherits from <see cref="WordInMemory"/>.
/// <para/>
/// It therefore handles the update of the gain and the achieved device gain.
/// </summary>
// ReSharper disable once InconsistentNaming
internal sealed class DacGainWordInMemory : WordInMemory, IHostsGainParameters, IHostsDeviceParameters
{
  	/// <summary>
  	/// Keeps the low 14 bits, which hold the attenuator word; the higher bits are ignored when
  	/// converting.
  	/// </summary>
  	private const UInt16 AttenuatorMask = 16383;
  	/// <summary>
  	/// The first channel's gain word sits this many words past the card base address, and channels
  	/// follow consecutively.
  	/// </summary>
  	private const Int32 DacChannel0WordOffset = 18;
    #region Constructor
	public DacGainWordInMemory([NotNull] CardDriver cardDriver, UInt16 channel)
		: base(cardDriver.CardHost, GetAddress(cardDriver, channel))
		// all parameters should already exist as the parent is responsible for
		// initialising this.
  
    {
		this.cardDriver = cardDriver;
		this.channel = channel;

		inputGainParameter = new DacGainDeviceParameter(this);
		achievedGainParameter = new AchievedGainDeviceParameter(this, ParameterId.AchievedGain.ToString());

    	// This is set before the initial word is computed, so gain writes made from now on reach
    	// memory.
    	isInitialised = true; // will be created once.
      
    	// get the current value for gain.
    	inputGainParameter.ConvertFormattedValueToNativeValue(inputGainParameter.FormattedValue
			, out gainWord);
      
    	// gainWord must hold the converted initial gain before the memory is initialised.
    	InitialiseMemory();
    }



	private static UInt32 GetAddress(CardDriver cardDriver, UInt16 channel)
	{
		return (UInt32) (cardDriver.AddressInHostMemory + DacChannel0WordOffset) + channel;
	}

	#endregion

  
	#region Public Properties
  
  
	[NotNull]
  
	public Dictionary<ParameterId, DeviceParameter> ParametersById
	{
		get
		{
			return new Dictionary<ParameterId, DeviceParameter>
			{
				// ReSharper disable RedundantNameQualifier
				{ParameterId.Gain, inputGainParameter},
				{ParameterId.AchievedGain, achievedGainParameter}
				// ReSharper restore RedundantNameQualifier
			};
		}
	}


	[NotNull]
  
	public override DeviceParameter[] DeviceParameters
	{
		get
		{
			// Only the input gain is exposed as a device parameter; the achieved gain is
			// read-only.
			return new DeviceParameter[]
			{
				inputGainParameter
			};
		}
	}
	
  
	/// <inheritdoc />
	public override UInt16 Value
	{
		get
		{
			lock (lockObject)
			{
				return gainWord;
			}
		}
	}

	/// <inheritdoc />
	Object IHostsGainParameters.LockObject { get { return lockObject; } }

	/// <inheritdoc />
	public UInt16 ExtractMenuItemAndAddCommand { get { return Value; } }

	/// <inheritdoc />
	public IProvidesOperatingLevel OperatingLevel
	{
		// ReSharper disable once ArrangeModifiersOrder
		// ReSharper disable once RedundantOverridenMember
		get
		{
			return cardDriver.CardHost.OperatingLevel;
		}
	}

	/// <inheritdoc />
	public GainDeviceParameter InputGainParameter { get { return inputGainParameter; } }

	/// <inheritdoc />
	public AchievedGainDeviceParameter AchievedGainParameter { get { return achievedGainParameter; } }

	/// <inheritdoc />
	Boolean IHostsGainParameters.SetGainInMemory(UInt16 gain)
	{ // don't need to update gain if it hasn't been initialised yet.
		// Writes that arrive during construction, before the flag is set, are accepted but not
		// stored.
		if (!isInitialised) return true;
      
		if(!CanBeWrittenTo) return false;

		// The cached word is updated even when the write then fails, so a later read comparison
		// uses the requested value.
		gainWord = gain;
		// ReSharper disable once ArrangeThisQualifier
		var accessor = MemoryWriter;
		if (accessor == null
			|| !accessor.WriteMemory(LocalAddress, gainWord))
		{ // not written
			return false;
		}

		return true;
	}
	/// <inheritdoc />
	Boolean IHostsGainParameters.ReadGainFromMemory(out UInt16 gain)
	{
		return ReadValueFromMemory(out gain);
	}

	#endregion

  
	#region Public Method Overrides

  
	/// <inheritdoc />
	protected override void ProcessNewWordFromMemory(UInt16 newWord)
	{
		// filter the new word first
    	var liveApp = (UInt16) (newWord & AttenuatorMask);
		
		// The achieved gain always follows the card, even when the word matches the cached one.
		AchievedGainParameter.ProcessNativeValue(liveApp);

		lock (lockObject)
		{
			// This compares the unmasked word, so a change only in the upper bits still counts as
			// new.
			if (gainWord == newWord) return;
			
			// An accepted value becomes the new cached word without being written back.
			if (InputGainParameter.ProcessNativeValue(liveApp))
			{ // the update was from the parameter server, don't resend this change to the memory.
				gainWord = newWord;
				return;
			}
			
			if (CanBeWrittenTo)
			{ // the receieved filter was off limits, upldate it to one that is hopefully within
				// the limits.
				var accessor = MemoryWriter;
				if (accessor != null)
				{
					// A rejected value is overwritten in memory with the last cached word,
					// restoring the previous gain.
					accessor.WriteMemory(LocalAddress, gainWord);
				}
			}
		}
	}

  
	/// <inheritdoc />
	protected override void Dispose(Boolean disposing)
	{
		try
		{
			if (disposing)
			{ // currently all managed resources are disposed, if there are
				// none then we should instead check if disposing is false, in which case
				// all unmanaged resources should be released.
			
				inputGainParameter.Dispose();
				// Both parameters are created by this word, so it disposes them.
				achievedGainParameter.Dispose();
			}
		}
		finally
		{
			base.Dispose(disposing);
		}
	}
  
	/// <inheritdoc />
	public override String ToString()
	{
		return String.Format("{0}.Dac[{1}]GainWord[@{2}][v:{3}]"
			, cardDriver, channel, LocalAddress, gainWord);
	}
  
	#endregion

  
	#region IHostsDeviceParameters Interface
  
  
	/// <inheritdoc />
	Families IHostsDeviceParameters.Family { get { return Families.Dac; } }

	/// <inheritdoc />
	String IHostsDeviceParameters.ParameterNamePrefix
	{
		get
		{
			// Parameter names are built from this prefix, so changing it renames the network
			// parameters.
			return "IOCard.DAC.GainWord.";
		}
	}
  
	/// <inheritdoc />
	String IHostsDeviceParameters.ParameterNameSuffix { get { return String.Empty; } }
  
	#endregion

	#region Private Fields
  
    [NotNull] private readonly CardDriver cardDriver;
    private readonly UInt16 channel;

    [NotNull] private readonly Object lockObject = new Object();
    private readonly Boolean isInitialised;
      
    // The value being sent to/from the memory.
    private UInt16 gainWord;
    
	// The input gain parameter.
	[NotNull]
	private readonly GainDeviceParameter inputGainParameter;

	// The achieved gain from the cards memory.
	[NotNull]
	private readonly AchievedGainDeviceParameter achievedGainParameter;
	#endregion
}
}
