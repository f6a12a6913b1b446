/*
 * Base for device parameters whose value is an enum TEnum. The native and formatted values are the
 * same type and pass through unchanged, and text input is parsed by enum member name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Parameter
{
public abstract class EnumDeviceParameter < TEnum > : DeviceParameter < TEnum, TEnum> where TEnum : struct
{
  /// <summary>
  /// Computed once per closed TEnum type from the enum's member names, and returned by
  /// AcceptedValues.
  /// </summary>
  private static readonly string? acceptedValuesText;

  static EnumDeviceParameter()
  {
    EnumDeviceParameter < TEnum >.acceptedValuesText = PRIRORA.UtilsLib.EnumerableExtensions.AsString < string > ( (IEnumerable < string >) Enum.GetNames(typeof(TEnum)), false, true, " ", (string) null, (string) null);
  }

  protected EnumDeviceParameter( IHostsDeviceParameters host) :
    base( host)
  {
  }

  protected internal override bool SetValue( string paramValue)
  {
    TEnum result;
    // This overload of TryParse is case-sensitive. RequestSet runs only when parsing succeeds, so
    // unparseable text returns false without requesting a change.
    return Enum.TryParse < TEnum > ( paramValue, out result) && this.RequestSet( result);
  }

  public override string? AcceptedValues => EnumDeviceParameter< TEnum >.acceptedValuesText;

  /// <summary>
  /// Compares the two values through object.Equals on the boxed second value.
  /// </summary>
  protected override bool AreConsideredEqual( TEnum first, TEnum second) => first.Equals ( (object) second);

  /// <summary>
  /// Both conversions copy the value and always succeed, because the formatted and native types are
  /// both TEnum.
  /// </summary>
  public override bool ConvertFormattedValueToNativeValue( TEnum formattedValue, out TEnum nativeValue)
  {
    nativeValue = formattedValue;
    return true;
  }

  public override bool ConvertNativeValueToFormattedValue( TEnum nativeValue, out TEnum formattedValue)
  {
    formattedValue = nativeValue;
    return true;
  }
}
}
