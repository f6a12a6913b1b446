using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

using IO=PRIRORA.IODevice;
using PX=PRIRORA.IODevice.Parameter;
using MEM=PRIRORA.IODevice.Memory;
using NT=PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IOCard
{
#pragma warning disable 1591

/// <summary>
/// Encapsulates the characteristics of an 8-channel
/// expansion DAC and its settings
/// </summary>
internal class Dac: CardIO<NT.DacSettings>
	{
	// Private constructors
	private Dac(Int32 index, IO.DeviceIO deviceIO,
		MEM.NameStringInMemory nameInMemory,
		Dictionary<TreeNodeOptionsBuilderType, PX.DeviceParameter> parameters) :
		base(index, deviceIO, parameters.Values.ToArray())
		{
		NameInMemory = nameInMemory;
		this.parameters = parameters;

		SubscribeToParameterEvents();
		}

	private readonly Dictionary<TreeNodeOptionsBuilderType, PX.DeviceParameter> parameters;
	private MEM.NameStringInMemory nameInMemory;

	#region private

	/// <summary>
	/// Gets the <see cref="GainDeviceParameter" /> object representing the
	/// adjustable gain for the DAC output port
	/// </summary>
	internal GainDeviceParameter GainParameter
		{ get { return parameters[TreeNodeOptionsBuilderType.Gain] as GainDeviceParameter; } }

	internal GainDeviceParameter AchievedGainParameter
		{ get { return parameters[TreeNodeOptionsBuilderType.AchievedGain] as GainDeviceParameter;	} }

	/// <summary>
	/// Gets the name of this DAC held in memory
	/// </summary>
	public MEM.NameStringInMemory NameInMemory
		{ get { return nameInMemory; } private set { nameInMemory = value; } }
	#endregion // private

	#region public

	/// <summary>
	/// Gets the current configuration as a <see cref="NT.DacSettings" /> object,
	/// or <c>null</c> if the <see cref="Dac"/> has been disposed
	/// </summary>
	public override NT.DacSettings Settings
		{
		get
			{
			if (Disposed)
				return null;

			return new NT.DacSettings()
				{
				Name = NameInMemory.Value,
				Gain = GainParameter.FormattedValue
				};
			}
		}

	private void SubscribeToParameterEvents()
		{
		// The name is subscribed along with the gain; achieved gain has no handler and raises no
		// setting change.
		NameInMemory.ValueUpdated += OnNameUpdated;
		GainParameter.ValueUpdated += OnGainUpdated;
		}

	/// <summary>
	/// Sets the configuration of this <see cref="Dac" />
	/// from the field values of a <see cref="NT.DacSettings" /> object
	/// </summary>
	/// <param name="settings"><see cref="NT.DacSettings" />
	/// containing field values to use</param>
	/// <returns><c>true</c> on success,
	/// <c>false</c> if this <see cref="Dac" /> has been disposed,
	/// or the operation otherwise fails</returns>
	public override Boolean ApplySettings(NT.DacSettings settings)
		{
		if (Disposed)
			return false;

		if (settings == null)
			return false;

		if (settings.FieldIsSet(NT.DacSettings.Fields.Name))
			NameInMemory.RequestSet(settings.Name);

		if (settings.FieldIsSet(NT.DacSettings.Fields.Gain))
			GainParameter.RequestSet(settings.Gain);

		return true;
		}
	#endregion // public

	#region IDisposable
	protected override void Dispose(Boolean disposing)
		{
		try
			{
			if (disposing)
				{
				// Disposing clears NameInMemory, so Settings and ApplySettings must not run after
				// disposal; their Disposed checks stop that.
				var nameVar = NameInMemory;
				if (nameVar != null)
					{
					nameVar.Dispose();
					NameInMemory = null;
					}

				// This disposes gain parameters that the gain word also disposes when it is itself
				// disposed.
				parameters.Values.DisposeAll();
				}
			}
		finally
			{
			base.Dispose(disposing);
			}
		}
	#endregion // IDisposable

	/// <summary>
	/// Creates the <see cref="Dac">8-ch expansion DAC modules</see>
	/// appearing in a given <see cref="CardDriver"/>
	/// </summary>
	/// <param name="cardDriver">The <see cref="CardDriver"/></param>
	/// <param name="deviceIOs">Array of all the <see cref="IO.DeviceIO"/> objects
	/// in the <paramref name="cardDriver"/> - making up the physical IO on that card</param>
	/// <param name="names">DAC names held in memory</param>
	/// <returns>Array of <see cref="Dac"/> objects defining the DACs
	/// in the <paramref name="cardDriver"/>
	/// </returns>
	public static Dac[] CreateAll(CardDriver cardDriver, IO.DeviceIO[] deviceIOs, MEM.NameStringInMemory[] names)
		{
		// One gain word per DeviceIO; the index is cast to UInt16, so more than 65535 outputs
		// would wrap.
		var gainWords = deviceIOs.Select((deviceIO, index) =>
			new DacOutputAnalogGainWord(cardDriver, (UInt16)index)).ToArray();
		// The gain words are passed to the driver before any Dac subscribes to their parameters.
		cardDriver.NavigateEditorAndClearCommand(gainWords);
		var dacs = deviceIOs.Select((deviceIO, index) =>
			new Dac(index, deviceIO, names[index],
				gainWords[index].GainParameters)).ToArray();
		return dacs;
		}

	#region Event handlers
	void OnNameUpdated(Object sender, ParameterValueEventArgs<String> e)
		{
		SettingChanged(new NT.DacSettings()
			{
			Name = e.Value
			});
		}

	void OnGainUpdated(Object sender, ParameterValueEventArgs<Double> e)
		{
		SettingChanged(new NT.DacSettings()
			{
			Gain = e.Value
			});
		}
	#endregion // Event handlers
	}


#pragma warning restore 1591
}
