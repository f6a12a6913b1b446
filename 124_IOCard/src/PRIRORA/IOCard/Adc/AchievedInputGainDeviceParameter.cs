namespace PRIRORA.IOCard.Adc
{
using System;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using SolraLor;
using SolraLor.Parameters;
using JetBrains.Annotations;

/// <summary>
/// Performs the role that <see cref="UpdatingDeviceParameter"/> typically performs, but
/// additionally sets itself as the target of a <see cref="GainOffsetParameter"/> so
/// that it can update accordingly.
/// </summary>
public sealed class AchievedInputGainDeviceParameter : AchievedGainDeviceParameter
{
	[CanBeNull]
	private Nullable<UInt16> lastNativeValue;
	[CanBeNull, ItemCanBeNull]
	private GainOffsetParameter gainOffsetParameter;

  
	/// <inheritdoc />
	internal AchievedInputGainDeviceParameter(
		[NotNull] IHostsGainParameters host, [NotNull] String name)
		: base(host, name)
	{
		// wait for GainOffsetParameter to initialise this
	}

	/// <summary>
	/// Sets the <see cref="GainOffsetParameter"/> whose value is added to this parameter and subscribes to its:
	/// <list type="Bullet">
	/// <item>
	/// value updated event, to update the value of this parameter.
	/// </item>
	/// <item>
	/// <see cref="Parameter.IsEnabledChanged"/> event, to update whether this parameter is enabled.
	/// </item>
	/// </list>
	/// </summary>
	internal void SetGainOffsetParameter([NotNull] GainOffsetParameter offsetParameter)
	{
		gainOffsetParameter = offsetParameter;

		// Both handlers are removed in Dispose, so setting a second offset parameter would leave
		// the first one subscribed.
		offsetParameter.ValueUpdated += OnGainOffsetValueUpdated;

		offsetParameter.IsEnabledChanged += OnGainOffsetIsEnabledChanged;


		// update the value and the enabled.
		UpdateIsEnabled();
		// A value received before the offset was attached is reprocessed now with the offset
		// added.
		ProcessLastNativeValue();
	}


	// ReSharper disable UnusedParameter.Local
	private void OnGainOffsetValueUpdated([NotNull] Object sender, [NotNull] ParameterValueEventArgs<Double> e)
	// ReSharper restore UnusedParameter.Local
	{
		ProcessLastNativeValue();
	}

	// ReSharper disable UnusedParameter.Local
	private void OnGainOffsetIsEnabledChanged([NotNull] Object sender, [NotNull] EventArgs e)
	// ReSharper restore UnusedParameter.Local
	{
		UpdateIsEnabled();
	}

	private void UpdateIsEnabled()
	{
		var service = gainOffsetParameter;

		// The parameter is enabled only once a native value has arrived and any offset parameter
		// is enabled.
		Boolean isEnabled = (service == null || service.IsEnabled) && lastNativeValue != null;

		// if was not enabled but now is.
		if (isEnabled)
			RefreshValue();

		// for IO cards, upon power up the value is zero until the
		// device reports a native value and an associated gain.
		IsEnabled = isEnabled;
	}

	private Boolean ProcessLastNativeValue()
	{
		// Goes through the base two-argument overload directly, so lastNativeValue is not
		// reassigned.
		return lastNativeValue.HasValue && base.ProcessNativeValue(lastNativeValue.Value);
	}

  
	#region Public Method Overrides

  
	/// <inheritdoc />
    public override Boolean ProcessNativeValue(UInt16 nativeValue, Boolean isValueFromBulkStatus)
    {
		// The first reported value switches the parameter from disabled to enabled.
		var isFirstValue = lastNativeValue == null;

		// Stored before enabling so that UpdateIsEnabled sees a value.
		lastNativeValue = nativeValue;

	  	if (isFirstValue)
			UpdateIsEnabled();

		return base.ProcessNativeValue(nativeValue, isValueFromBulkStatus);
    }

  
	/// <summary>
    /// If <see cref="lastNativeValue"/> has a value, this updates the parameter. Otherwise it returns
    /// <see langword="false"/>.
    /// </summary>
    protected override Boolean RefreshValue()
    {
		return ProcessLastNativeValue();
    }

  
	/// <summary>
    /// Converts the native value and adds the value of the <see cref="GainOffsetParameter"/>, if there is one.
    /// Returns <see langword="false"/> if the conversion fails or the <see cref="GainOffsetParameter"/> is not enabled.
    /// </summary>
    [ContractAnnotation("=> false, formattedValue: null")]
    [ContractAnnotation("=> true, formattedValue: notnull")]
    public override Boolean ConvertNativeValueToFormattedValue(UInt16 nativeValue, out Double formattedValue)
    {
		if (!base.ConvertNativeValueToFormattedValue(nativeValue, out formattedValue))
		{
			return false;
		}

		var service = gainOffsetParameter;

		if (service != null)
		{
			// A disabled offset makes the conversion fail rather than report a gain without the
			// offset.
			if(!service.IsEnabled) return false;

			// For example, a converted gain of -3 dB with a +6 dB offset reports +3 dB.
			formattedValue += service.FormattedValue;
		}
      
		return true;
    }
	
  
	/// <inheritdoc />
	protected override void Dispose(Boolean disposing)
	{
		try
		{
			if (disposing)
			{
				var service = gainOffsetParameter;

				if (service != null)
				{
					service.ValueUpdated -= OnGainOffsetValueUpdated;

					service.IsEnabledChanged -= OnGainOffsetIsEnabledChanged;

					// Clearing the reference makes a repeated Dispose skip the unsubscription.
					gainOffsetParameter = null;
				}
			}
		}
		finally
		{
			base.Dispose(disposing);
		}
	}

	#endregion
}
}
