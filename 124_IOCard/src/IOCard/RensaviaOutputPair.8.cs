using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.IOCard
{
#pragma warning disable 1591

/// <summary>
/// Encapsulates an RENSAVIA/EBU SRC and its settings
/// </summary>
internal class RensaviaOutputPair: CardIO<RensaviaOutputPairSettings>
	{
	// Private types
	#region ParameterId

	enum ParameterId
		{
		SrcEnable,
		ClockSelect,
		RateSelect
		}

	#endregion // private types

	// Private constructors
	RensaviaOutputPair(Int32 index, DeviceIO deviceIO,
		Dictionary<ParameterId, DeviceParameter> parameters) :
		base (index, deviceIO, parameters.Values.ToArray())
		{
		// The dictionary must be stored before subscribing, because the parameter properties read
		// from it.
		this.parameters = parameters;
		SubscribeToParameterEvents();
				
		groupStream = new GroupStreamBuilderType(this);
		}

	// Private fields
	/// <summary>
	/// Object whose Debugger attribute can be set to produce trace messages
	/// </summary>
	static readonly SeverityTraceSource traceSource =
		new SeverityTraceSource("IOCard.RensaviaOutputPair", true);

	readonly Dictionary<ParameterId, DeviceParameter> parameters;

	GroupStreamBuilderType groupStream;

	// Internal properties
	/// <summary>
	/// Gets the <see cref="DeviceParameter"/> that enables the SRC,
	/// or <c>null</c> if it is not a <see cref="DeviceParameter{T}"/>
	/// where <c>T</c> is <c>bool</c>
	/// </summary>
	internal DeviceParameter<bool> SrcEnableParameter
		{ get { return parameters[ParameterId.SrcEnable] as DeviceParameter<bool>; } }	

	/// <summary>
	/// Gets the <see cref="DeviceParameter"/> that selects the clock,
	/// or <c>null</c> if it is not a <see cref="DeviceParameter{T}"/>
	/// where <c>T</c> is <c>bool</c>
	/// </summary>
	internal DeviceParameter<bool> ClockSelectParameter
		{ get { return parameters[ParameterId.ClockSelect] as DeviceParameter<bool>; } }

	/// <summary>
	/// Gets the <see cref="DeviceParameter"/> that selects the rate,
	/// or <c>null</c> if it is not a <see cref="DeviceParameter{T}"/>
	/// where <c>T</c> is <see cref="RensaviaOutputPairSettings.Rate"/>
	/// </summary>
	internal DeviceParameter<RensaviaOutputPairSettings.Rate> RateSelectParameter
		{ get { return parameters[ParameterId.RateSelect] as
			DeviceParameter<RensaviaOutputPairSettings.Rate>; } }

	/// <summary>
	/// Gets the current configuration as a <see cref="RensaviaOutputPairSettings"/> object,
	/// or <c>null</c> if this <see cref="RensaviaOutputPair"/>
	/// has been disposed
	/// </summary>
	public override RensaviaOutputPairSettings Settings
		{
		get
			{
			if (Disposed)
				return null;

			// Each parameter getter uses an "as" cast, so a parameter of another type yields null
			// and the read below throws rather than returning partial settings.
			var rv =  new RensaviaOutputPairSettings()
				{
				SrcEnabled = SrcEnableParameter.FormattedValue,
				Clock = ClockSelectParameter.FormattedValue.ToClockSelect(),
				RateSelection = RateSelectParameter.FormattedValue
				};

			// Verbose tracing formats the settings through ToString, which reads all three
			// parameters again.
			traceSource.TraceEvent(TraceEventType.Verbose, 0, "{0}.get_Settings returning \"{1}\"", this, rv);
			return rv;
			}
		}

	void SubscribeToParameterEvents()
		{
		SrcEnableParameter.ValueUpdated += OnSrcEnableUpdated;
		ClockSelectParameter.ValueUpdated += OnClockSelectUpdated;
		RateSelectParameter.ValueUpdated += OnRateSelectUpdated;
		}

	/// <summary>
	/// Sets the configuration of this <see cref="RensaviaOutputPair"/>
	/// from the field values of a <see cref="RensaviaOutputPairSettings"/> object
	/// </summary>
	/// <param name="settings"><see cref="RensaviaOutputPairSettings"/>
	/// containing field values to use</param>
	/// <returns><c>true</c> on success, <c>false</c> if couldn't
	/// set configuration</returns>
	public override bool ApplySettings(RensaviaOutputPairSettings settings)
		{
		traceSource.TraceEvent(TraceEventType.Start, 0, "{0}.ApplySettings({1})", this, settings);

		try
			{
			// The disposed and null checks sit inside the try, so the Stop trace is still written
			// when they return early.
			if (Disposed)
				return false;

			if (settings == null)
				return false;

			// Only fields marked as set are written, so a partial settings object leaves the other
			// hardware values unchanged.
			if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.SrcEnabled))
				SrcEnableParameter.RequestSet(settings.SrcEnabled);

			if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.Clock))
				ClockSelectParameter.RequestSet(settings.Clock.ToBool());

			if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.RateSelection))
				RateSelectParameter.RequestSet(settings.RateSelection);

			// True means every requested write was issued; RequestSet results are not checked, so
			// it does not confirm the hardware took the values.
			return true;
			}
		finally
			{
			traceSource.TraceEvent(TraceEventType.Stop, 0, "{0}.ApplySettings({1})", this, settings);
			}
		}

	public override string ToString()
		{
		return string.Format("RensaviaOutputPair [i: {0}] [SRC in: {1}] [clock: {2}] [rate: {3}]",
			IndexOnCard, SrcEnableParameter.FormattedValue,
			ClockSelectParameter.FormattedValue, RateSelectParameter.FormattedValue);
		}


	/// <summary>
	/// Creates the <see cref="WordInMemory"/> objects
	/// for the <see cref="RensaviaOutputPair"/> objects on a <see cref="CardDriver"/>
	/// </summary>
	/// <param name="cardDriver">The <see cref="CardDriver"/></param>
	/// <returns>Dictionary of <see cref="WordInMemory"/> objects
	/// used by the <see cref="CreateAll(CardDriver, DeviceIO[])"/> method
	/// </returns>
	static Dictionary<ParameterId, WordInMemory> CreateMemoryWords(CardDriver cardDriver)
		{
		var rv = new Dictionary<ParameterId, WordInMemory>();

		// The key name doubles as the word's name, so renaming an enum member changes the name
		// passed to the driver.
		rv.Add(ParameterId.SrcEnable,
			cardDriver.CloseTeltanexAndClearCommand(ParameterId.SrcEnable.ToString(),
				TextFileAttributeBuilderType.nextLine, true, false));
				
		rv.Add(ParameterId.ClockSelect,
			cardDriver.CloseTeltanexAndClearCommand(ParameterId.ClockSelect.ToString(),
				TextFileAttributeBuilderType.categoryCollection, false, false));

		rv.Add(ParameterId.RateSelect,
			cardDriver.ResolveBookmarkAndClearCommand<RensaviaOutputPairSettings.Rate>(ParameterId.RateSelect.ToString(),
				TextFileAttributeBuilderType.firstGenerator, default(RensaviaOutputPairSettings.Rate)));

		return rv;
		}

	/// <summary>
	/// Creates the <see cref="RensaviaOutputPair">RENSAVIA/EBU SRCs</see>
	/// on a given <see cref="CardDriver"/>
	/// </summary>
	/// <param name="cardDriver">The <see cref="CardDriver"/></param>
	/// <param name="deviceIOs">Array of all the <see cref="DeviceIO"/> objects
	/// on the <paramref name="cardDriver"/> - making up the physical IO on that card</param>
	/// <returns>Array of <see cref="RensaviaOutputPair"/> objects defining the SRCs
	/// on the <paramref name="cardDriver"/>
	/// </returns>
	internal static RensaviaOutputPair[] CreateAll(CardDriver cardDriver, DeviceIO[] deviceIOs)
		{
		var memoryWords = CreateMemoryWords(cardDriver);

		// Every memory word is passed to the driver before any pair is built, so each parameter
		// exists before a handler subscribes to it.
		cardDriver.NavigateEditorAndClearCommand(memoryWords.Values);

		// The pair's index is its position in deviceIOs, and the same index selects this pair's
		// share of the shared memory words.
		var rensaviaOutputPairs = deviceIOs.Select((deviceIO, index) =>
			new RensaviaOutputPair(index, deviceIO,
			XmlFileOptionsBuilderType.SplitReference<ParameterId>(memoryWords, index)));

		return rensaviaOutputPairs.ToArray();
		}

	#region IDisposable

	protected override void Dispose(Boolean disposing)
		{
		try
			{
			if (disposing)
				{
				// Copying the field to a local means the dispose and the null test act on the same
				// reference.
				GroupStreamBuilderType stream = groupStream;
				if (null != stream)
					{
					stream.Dispose();
					groupStream = null;
					}
				}
			}
		finally
			{
			base.Dispose(disposing);
			}
		}
	#endregion // IDisposable

	#region Event handlers
	void OnSrcEnableUpdated(Object sender, ParameterValueEventArgs<Boolean> e)
		{
		// Each handler reports only the field that changed, so listeners get a settings object
		// with one field set.
		SettingChanged(new RensaviaOutputPairSettings()
			{
			SrcEnabled = e.Value
			});
		}

	void OnClockSelectUpdated(Object sender, ParameterValueEventArgs<Boolean> e)
		{
		SettingChanged(new RensaviaOutputPairSettings()
			{
			Clock = e.Value.ToClockSelect()
			});
		}

	void OnRateSelectUpdated(Object sender, ParameterValueEventArgs<RensaviaOutputPairSettings.Rate> e)
		{
		SettingChanged(new RensaviaOutputPairSettings()
			{
			RateSelection = e.Value
			});
		}
	#endregion // Event handlers

	}


#pragma warning restore 1591
}
