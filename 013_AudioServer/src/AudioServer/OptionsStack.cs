/*
 * Exposes one enum-valued setting as a generic function and, when a command level is supplied, as
 * two console commands. The constructor hands the base an assigner function, a storage function
 * chosen by the storage class, and a no-grouping function, then registers the SET and SHow
 * commands. Both commands read or change the value held by the base. When the base invokes
 * UpdateHardware, ValueChanged is raised and the new value is traced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using PRIRORA.AudioServer.Settings;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace AudioServer
{
  class OptionsStack<TEnum> : EnumGenericFunction<TEnum> where TEnum : struct
  {
    // A trace source for outputting debug text.
    private static readonly SeverityTraceSource TheTrace = new SeverityTraceSource(@"EnumSettingsFunction<" + typeof(TEnum) + ">", SourceLevels.Information);

    public event EventHandler ValueChanged;
    /// <summary>
    /// Copies the delegate to a local before the null check, so a subscriber removed after the
    /// check cannot cause a null invocation.
    /// </summary>
    private void FireValueChanged()
    {
      EventHandler ev = ValueChanged;
      if (ev != null)
        ev.Invoke(this, EventArgs.Empty);
    }

    protected override void UpdateHardware()
    {
      FireValueChanged();
      TheTrace.TraceEvent(TraceEventType.Information, 0, @"Setting ""{0}"" changed to {1}", GenericAssignerFunction.Name, CurrentEnumValue.EnumValue);
    }

    /// <summary>
    /// Builds one line per enum member as its integer value then its name, so a member Off with
    /// value 0 gives "  0 = Off".
    /// </summary>
    private static string DescribeValues()
    {
      StringBuilder stringBuilder = new StringBuilder();
      foreach (TEnum oSetting in Enum.GetValues(typeof (TEnum)))
        stringBuilder.AppendFormat(@"  {0} = {1}", Convert.ToInt32(oSetting), oSetting).AppendLine();
      return stringBuilder.ToString();
    }

    /// <summary>
    /// If the "value" argument does not parse as a TEnum, a message is printed and the setting is
    /// left unchanged.
    /// </summary>
    private void SetValueCommand(UserArgumentValues rArgValues)
    {
      TEnum oSetting;
      if (rArgValues.GetEnumValueForArgument(@"value", out oSetting))
        SetValue(new EnumValueEventArgs<TEnum>(oSetting));
      else
        Console.WriteLine(@"No valid new value specified for this setting");
    }

    /// <summary>
    /// Lists every member in declaration order and marks the one equal to the current value.
    /// </summary>
    private void ShowValuesCommand(UserArgumentValues rArgValues)
    {
      foreach (TEnum Setting in Enum.GetValues(typeof (TEnum)))
        Console.WriteLine(@"{0}: {1}{2}",
          Convert.ToInt32(Setting), Setting,
          Setting.Equals(CurrentEnumValue.EnumValue) ? @" <-- Current value" : String.Empty);
    }

    public OptionsStack(string oName, string[] oValues, EnumValueEventArgs<TEnum> oDefault, CmdLevel oMessages = null, SettingsStorageClass oSettingsStore = SettingsStorageClass.ShowfileStorage, IEnumerable<TEnum> sListeners = null)
      : base(oDefault, sListeners, false)
    {
      SetFunctions(
        new EnumGenericAssignerFunction<TEnum>(oName, AssignerRegularity.NoAssignment, 0, 0, oValues, this),
        SettingsFunctionResources.MakeGenericStorage(oSettingsStore, this),
        new NoGenericGrouping(this)
        );

      // Commands Interface
      if (oMessages != null)
      {
        // The help text embeds DescribeValues, computed once here, and the command names are the
        // prefix joined directly to oName.
        oMessages.AddCmd(new Cmd(@"SET" + oName, @"Sets the " + oName, SetValueCommand,
          new MandatoryArgument(@"value", "The new value for this setting:\n" + DescribeValues())));

        oMessages.AddCmd(new Cmd(@"SHow" + oName, @"Shows the " + oName, ShowValuesCommand));
      }
    }
  }
}
