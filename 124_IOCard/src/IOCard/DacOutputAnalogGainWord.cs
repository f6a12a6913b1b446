using System;
using System.Threading;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IOCard
{
/// <summary>
/// Provides access to a word in memory
/// on a <see cref="CardDriver"/>, that reads/writes
/// the bit pattern representing the gain setting of a <see cref="Dac">DAC</see>.
/// </summary>
sealed class DacOutputAnalogGainWord: WordInMemory,
	IHostsGainParameters, IHostsDeviceParameters
	{
	// Const
	const UInt16 GainMask = 0b0011_1111_1111_1111;

	/// <summary>
	/// Guards the cached gain word
	/// </summary>
	private readonly Object lockObject = new Object();

	/// <summary>
	/// Gets the cached value of the gain word
	/// </summary>
	public override UInt16 Value
		{
		get
			{
			Boolean lockTaken = false;

			UInt16 rv;
			try
				{
				System.Threading.Monitor.Enter(lockObject, ref lockTaken);
				rv = cachedValue;
				}
			finally
				{
				if (lockTaken)
					System.Threading.Monitor.Exit(lockObject);
				}

			return rv;
			}
		}
	Object IHostsGainParameters.LockObject { get { return lockObject; } }

	/// <summary>
	/// Gets the cached value of the gain word
	/// </summary>
	public UInt16 GainWord { get { return Value; } }

	public DacOutputAnalogGainWord(CardDriver cardDriver, UInt16 dacIndex) :
		base(cardDriver.CardHost, GetAddress(cardDriver, dacIndex))
		{
		this.cardDriver = cardDriver;
		this.dacIndex = dacIndex;

		#region Get the gain control parameter

		gainParameter = new DacGainDeviceParameter(this);
		achievedGainParameter = new AchievedGainDeviceParameter(this, TreeNodeOptionsBuilderType.AchievedGain.ToString());

		gainWordEnabled = true;

		UInt16 nativeValue;
		gainParameter.ConvertFormattedValueToNativeValue(gainParameter.FormattedValue, out nativeValue);
		// The cache starts from the parameter's initial value converted to a word, before memory
		// is initialised.
		cachedValue = nativeValue;

		#endregion //Get the device parameter

		InitialiseMemory();
		}

	/// <summary>
	/// Gets the <see cref="DeviceParameter"/> objects that
	/// represent the gain of this DAC
	/// </summary>
	public System.Collections.Generic.Dictionary<TreeNodeOptionsBuilderType, DeviceParameter> GainParameters
		{
		get
			{
			var parameters = new System.Collections.Generic.Dictionary<TreeNodeOptionsBuilderType, DeviceParameter>();
			parameters.Add(TreeNodeOptionsBuilderType.Gain, gainParameter);
			parameters.Add(TreeNodeOptionsBuilderType.AchievedGain, achievedGainParameter);
			return parameters;
			}
		}

	/// <summary>
	/// Gets the <see cref="DeviceParameter">device parameters</see>
	/// that apply to this device
	/// </summary>
	public override DeviceParameter[] DeviceParameters
		{ get { return new DeviceParameter[] { gainParameter }; } }

	/// <summary>
	/// Gets the <see cref="GainDeviceParameter"/> that represents the
	/// adjustable gain for the DAC output port of this DAC
	/// </summary>
	public GainDeviceParameter InputGainParameter
		{ get { return gainParameter; } }

	/// <summary>
	/// Gets the <see cref="AchievedGainDeviceParameter"/> that represents the
	/// achieved gain for the DAC output port of this DAC
	/// </summary>
	public AchievedGainDeviceParameter AchievedGainParameter
		{ get { return achievedGainParameter; } }

	public IProvidesOperatingLevel OperatingLevel
		{ get { return cardDriver.CardHost.OperatingLevel; } }

	bool IHostsGainParameters.SetGainInMemory(UInt16 gainWord)
		{
		// gainWordEnabled is set only in the constructor, and always to true, so this return is
		// never taken.
		if (!gainWordEnabled)
			return true;

		if (!CanBeWrittenTo)
			return false;

		// The cache is updated before the write, so a failed write leaves the cache ahead of the
		// hardware.
		cachedValue = gainWord;

		var writer = MemoryWriter;
		if ((writer==null) || !writer.WriteMemory(LocalAddress, cachedValue))
			return false;
		return true;
		}

	bool IHostsGainParameters.ReadGainFromMemory(out UInt16 gainWord)
		{
		return ReadValueFromMemory(out gainWord);
		}

	protected override void ProcessNewWordFromMemory(UInt16 newWord)
	{
		// Only the low 14 bits carry gain; any upper bits are masked off before conversion.
		var gainBits = (UInt16)(newWord & GainMask);

		// Achieved gain is updated on every read, even when the cached word is unchanged.
		AchievedGainParameter.ProcessNativeValue(gainBits);

		Boolean lockTaken = false;
		try
			{
			System.Threading.Monitor.Enter(lockObject, ref lockTaken);
			// The comparison uses the whole word including upper bits, while the parameters
			// receive only the masked gain bits.
			if (cachedValue == newWord)
				return;

			// Update the UI
			if (InputGainParameter.ProcessNativeValue(gainBits))
				cachedValue = newWord;
			else if (CanBeWrittenTo)
				{
				var writer = MemoryWriter;
				if (writer!=null)
					writer.WriteMemory(LocalAddress, cachedValue);
				}
			}
		finally
			{
			if (lockTaken)
				System.Threading.Monitor.Exit(lockObject);
			}
		}

	#region Address
	/// <summary>
	/// Calculates the address of a particular DAC output gain in memory
	/// </summary>
	/// <param name="cardDriver"><see cref="CardDriver"/> providing the memory base address</param>
	/// <param name="dacIndex">The 0-based index of the DAC on the card</param>
	static UInt32 GetAddress(CardDriver cardDriver, UInt16 dacIndex)
		{
		// Gain words are consecutive: DAC n sits at the card base address plus 18 plus n.
		return (UInt32) (cardDriver.AddressInHostMemory + 18)
			+ dacIndex;
		}
	#endregion

	#region IDisposable

	protected override void Dispose(Boolean disposing)
		{
			try
				{
				if (disposing)
					{
					gainParameter.Dispose();
					achievedGainParameter.Dispose();
					}
				}
			finally
				{
				base.Dispose(disposing);
				}
		}
	#endregion

	public override String ToString()
		{
		return String.Format("{0}.Dac[{1}]GainWord[@{2}][v:{3}]",
			cardDriver, dacIndex, LocalAddress, cachedValue);
		}

	#region Protocol
	Families IHostsDeviceParameters.Family { get { return Families.PlayAudio; } }
	#endregion

	private readonly CardDriver cardDriver;
	private readonly UInt16 dacIndex;
	private readonly Boolean gainWordEnabled;
	private UInt16 cachedValue;

	#region IHostsDeviceParameters

	private readonly GainDeviceParameter gainParameter;
	private readonly AchievedGainDeviceParameter achievedGainParameter;
	#endregion // IHostsDeviceParameters
	}
}
