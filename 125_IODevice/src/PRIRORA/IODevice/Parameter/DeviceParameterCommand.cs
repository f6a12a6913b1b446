/*
 * Registers a PARAM console command on a command level and carries it out. The arguments choose
 * the parameters. Without an IO name, the command takes every device IO of the host, plus the
 * host's own driver parameters when the host is a DeviceDriverBase. With an IO name, it takes one
 * IO slot, optionally narrowed to one IO number. A case-insensitive substring match on the
 * parameter name can narrow the set further. If a value is given, it is written to each selected
 * parameter and each outcome is printed. Otherwise the parameters are printed as a table chosen by
 * the -i and -r switches. A failed lookup prints a message and ends the command with nothing else
 * printed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Parameter
{
public class DeviceParameterCommand
{
  /// <summary>
  /// These switch names are used both to build the switch arguments and to test for them in
  /// Execute, so the two uses stay in step through these constants.
  /// </summary>
  private const string InputSwitch = "input";
  private const string ReadOnlySwitch = "readonly";
  /// <summary>
  /// Host whose device IO and parameters every invocation of the registered command reads; it is
  /// set once in the constructor.
  /// </summary>
  private readonly IHasDeviceIO deviceIOHost;

  public DeviceParameterCommand( IHasDeviceIO deviceIOHost, CmdLevel cmdLevel )
  {
    PriroraAssert.Assert( deviceIOHost != null, "deviceIOHost != null");
    PriroraAssert.Assert( cmdLevel != null, "cmdLevel != null");
    this.deviceIOHost = deviceIOHost;
    // The description embeds the host's ToString text, and OnCommand becomes the handler that the
    // command interpreter calls with the parsed arguments.
    cmdLevel.AddCmd( (CmdBase) new Cmd( "PARAM", string.Format( "Gets/sets values of device parameters of {0}.", deviceIOHost), new CmdArgsDelegate( this.OnCommand), DeviceParameterCommand.StandardArguments.ToArray<Argument>()));
  }

  /// <summary>
  /// Default table, shared by all instances because it is static. The read-only column adds "
  /// (local)" after the check mark when IsLocallyReadOnly(false) is true, so a locally read-only
  /// parameter shows both marks.
  /// </summary>
  private static readonly Tabulator<DeviceParameter> standardTabulator = new Tabulator<DeviceParameter>(new ColumnDefinition<DeviceParameter>( "host", (ColumnDefinition<DeviceParameter>.SelectValue) (parameter => (object) parameter.Host!)), new ColumnDefinition<DeviceParameter>( "name", (ColumnDefinition<DeviceParameter>.SelectValue) (parameter => (object) parameter.Name!)), new ColumnDefinition<DeviceParameter>( "value", (ColumnDefinition<DeviceParameter>.SelectValue) (parameter => (object) parameter.Value!)), new ColumnDefinition<DeviceParameter>( "enabled", (ColumnDefinition<DeviceParameter>.SelectValue) (parameter => (object) parameter.IsEnabled.ToCheckMarkString())), new ColumnDefinition<DeviceParameter>( "active", (ColumnDefinition<DeviceParameter>.SelectValue) (parameter => (object) parameter.IsActive.ToCheckMarkString())), new ColumnDefinition<DeviceParameter>( "read-only", (ColumnDefinition<DeviceParameter>.SelectValue) (parameter =>
  {
    string? checkMarkString = parameter.IsReadOnly.ToCheckMarkString();
    if (parameter.IsLocallyReadOnly(false))
      checkMarkString += " (local)";
    return (object) checkMarkString;
  })), new ColumnDefinition<DeviceParameter>( "propagation", (ColumnDefinition<DeviceParameter>.SelectValue) (parameter => (object) parameter.PropagationPolicy)), new ColumnDefinition<DeviceParameter>( "can set", (ColumnDefinition<DeviceParameter>.SelectValue) (parameter => (object) parameter.CanSetValueInHost.ToCheckMarkString())), new ColumnDefinition<DeviceParameter>( "colour", (ColumnDefinition<DeviceParameter>.SelectValue) (parameter => (object) parameter.Colour)));
  /// <summary>
  /// Table used with -i; it shows each parameter's AcceptedValues text beside its name.
  /// </summary>
  private static readonly Tabulator<DeviceParameter> inputTabulator = new Tabulator<DeviceParameter>(new ColumnDefinition<DeviceParameter>( "name", (ColumnDefinition<DeviceParameter>.SelectValue) (parameter => (object) parameter.Name!)), new ColumnDefinition<DeviceParameter>( "accepted input", (ColumnDefinition<DeviceParameter>.SelectValue) (parameter => (object) parameter.AcceptedValues!)));
  /// <summary>
  /// Table used with -r. The on-host column shows the inverse of CanSetValueInHost, so it is marked
  /// when the host cannot set the value.
  /// </summary>
  private static readonly Tabulator<DeviceParameter> readOnlyTabulator = new Tabulator<DeviceParameter>(new ColumnDefinition<DeviceParameter>( "name", (ColumnDefinition<DeviceParameter>.SelectValue) (parameter => (object) parameter.Name!)), new ColumnDefinition<DeviceParameter>( "read-only", (ColumnDefinition<DeviceParameter>.SelectValue) (parameter => (object) parameter.IsReadOnly.ToCheckMarkString())), new ColumnDefinition<DeviceParameter>( "on-host", (ColumnDefinition<DeviceParameter>.SelectValue) (parameter => (object) (!parameter.CanSetValueInHost).ToCheckMarkString())), new ColumnDefinition<DeviceParameter>( "locally", (ColumnDefinition<DeviceParameter>.SelectValue) (parameter => (object) parameter.IsLocallyReadOnly(false).ToCheckMarkString())), new ColumnDefinition<DeviceParameter>( "tokens", (ColumnDefinition<DeviceParameter>.SelectValue) (parameter => (object) parameter.ReadOnlyTokensDebugString)));

  /// <summary>
  /// Builds a new array on each read. The short letters are d, s, n, p, i, v and r, in the order
  /// the arguments are registered.
  /// </summary>
  public static IEnumerable<Argument> StandardArguments
  {
    get
    {
      return new Argument[7]
      {
        CommandArgumentExtensions.BuildSwitchValueArgument( CommandArgument.DeviceIoName, 'd'),
        CommandArgumentExtensions.BuildSwitchValueArgument( CommandArgument.IoStyle, 's'),
        CommandArgumentExtensions.BuildSwitchValueArgument( CommandArgument.IoNumber, 'n'),
        CommandArgumentExtensions.BuildSwitchValueArgument( CommandArgument.ParamName, 'p'),
        (Argument) new SwitchArgument( 'i', InputSwitch, "Print the accepted input values."),
        CommandArgumentExtensions.BuildSwitchValueArgument( CommandArgument.Value, 'v'),
        (Argument) new SwitchArgument( 'r', ReadOnlySwitch, "Print in-depth ReadOnly state.")
      };
    }
  }

  /// <summary>
  /// Any exception from Execute is caught and only its message is printed, so a failing parameter
  /// lookup or set does not escape into the command interpreter.
  /// </summary>
  private void OnCommand( UserArgumentValues args)
  {
    try
    {
      DeviceParameterCommand.Execute( args, this.deviceIOHost);
    }
    catch ( Exception ex)
    {
      Console.WriteLine( "Encountered an error getting/setting device parameter values: {0}", ex.Message);
    }
  }

  public static void Execute( UserArgumentValues args, IHasDeviceIO deviceIOHost)
  {
    PriroraAssert.Assert( args != null);
    IEnumerable < DeviceParameter > parameters;
    string s;
    // The presence of the device IO name decides between the single-slot lookup and the
    // all-parameters path.
    if ( args.GetValueForArgument( CommandArgumentExtensions.NameString(CommandArgument.DeviceIoName), out s))
      parameters = DeviceParameterCommand.GetParametersForDeviceIO( deviceIOHost, args, s);
    else
      parameters = DeviceParameterCommand.GetAllParameters( deviceIOHost);
    // A null result means the slot lookup failed and has already printed why, so nothing more is
    // printed.
    if ( parameters == null)
      return;
    string s1;
    Tabulator < DeviceParameter > tabulator;
    if ( args.GetValueForArgument( CommandArgumentExtensions.NameString(CommandArgument.ParamName), out s1))
    {
      DeviceParameterCommand.NameContainsFilter nameFilter = new DeviceParameterCommand.NameContainsFilter();
      // The search text is lowercased once here, and Matches lowercases each parameter name. For
      // example, "Gain" then matches both "gain" and "InputGain".
      nameFilter.name = s1.ToLower();
      parameters = parameters.Where<DeviceParameter>( new Func<DeviceParameter, bool>( nameFilter.Matches));
    }
    string s2;
    // A given value switches to set mode, and no table is printed. If the filter leaves no
    // parameters, the loop prints nothing at all.
    if ( args.GetValueForArgument( CommandArgumentExtensions.NameString(CommandArgument.Value), out s2))
    {
      foreach ( DeviceParameter deviceParameter in parameters)
        Console.WriteLine( deviceParameter.SetValue( s2) ? "Set \"{0}\" to \"{1}\"" : "Failed to set \"{0}\" to \"{1}\"", deviceParameter.Name, s2);
    }
    else
    {
      tabulator = DeviceParameterCommand.standardTabulator;
      // If both -i and -r are given, the read-only table wins because it is tested last.
      if ( args.ArgumentIsPresent(InputSwitch))
        tabulator = DeviceParameterCommand.inputTabulator;
      if ( args.ArgumentIsPresent(ReadOnlySwitch))
        tabulator = DeviceParameterCommand.readOnlyTabulator;
      Console.WriteLine( tabulator.Tabulate( parameters, false));
    }
  }

  /// <summary>
  /// Lists driver-level parameters first, then the parameters of every IO the host selects; a host
  /// that is not a DeviceDriverBase adds only the IO parameters.
  /// </summary>
  private static IEnumerable < DeviceParameter >? GetAllParameters( IHasDeviceIO deviceIOHost)
  {
    DeviceDriverBase deviceDriverBase = deviceIOHost as DeviceDriverBase;
    IEnumerable < DeviceParameter >[] enumerables = new IEnumerable < DeviceParameter >[2]
    {
      deviceDriverBase == null ? Enumerable.Empty < DeviceParameter >() : deviceDriverBase.Parameters,
      deviceIOHost.SelectAllIO().SelectMany < DeviceIO, DeviceParameter >( (Func<DeviceIO, IEnumerable < DeviceParameter >>) (deviceIO => deviceIO.DeviceParameters))
    };
    return Enumerables.Flatten<DeviceParameter>( enumerables);
  }

  private static IEnumerable < DeviceParameter >? GetParametersForDeviceIO(
    IHasDeviceIO deviceIOHost,
    UserArgumentValues args,
    string deviceIOName)
  {
    DeviceIOCollection.IoSlotId result;
    // The IO style is required once an IO name is given; if it cannot be obtained as an IoSlotId,
    // the message names both arguments and null ends the command.
    if ( !args.GetEnumValueForArgument < DeviceIOCollection.IoSlotId > ( CommandArgumentExtensions.NameString(CommandArgument.IoStyle), out result))
    {
      Console.WriteLine( "{0} must be supplied if {1} is specified.", CommandArgument.IoStyle, CommandArgument.DeviceIoName);
      return (IEnumerable < DeviceParameter >) null;
    }
    int result1;
    DeviceIO? deviceIo;
    // Without an IO number, the command collects the parameters of every IO in the named slot
    // instead of a single IO.
    if ( !args.GetInt32ValueForArgument( CommandArgumentExtensions.NameString(CommandArgument.IoNumber), out result1))
    {
      IEnumerable < DeviceIO >? source = deviceIOHost.GetSlotIO( deviceIOName, result);
      if ( source == null)
      {
        Console.WriteLine( "Failed to find \"{0}\" {1} in \"{2}\"", deviceIOName, result, deviceIOHost);
        return (IEnumerable < DeviceParameter >) null;
      }
      // ToArray takes a fixed snapshot of the slot's parameters before any filtering or setting.
      return (IEnumerable < DeviceParameter >) source.SelectMany < DeviceIO, DeviceParameter >( (Func<DeviceIO, IEnumerable < DeviceParameter >>) (deviceIO => deviceIO.DeviceParameters)).ToArray < DeviceParameter >();
    }
    // With an IO number, exactly one IO is looked up by name, style and number.
    deviceIo = deviceIOHost.GetSlotIO( deviceIOName, result, result1);
    if ( deviceIo == null)
    {
      Console.WriteLine( "Failed to find \"{0}\" {1} {2} in \"{3}\"", deviceIOName, result, result1, deviceIOHost);
      return (IEnumerable < DeviceParameter >) null;
    }
    return (IEnumerable < DeviceParameter >) deviceIo.DeviceParameters.ToArray < DeviceParameter >();
  }

  /// <summary>
  /// Holds the lowercased search text; Execute sets name before Matches is used by Where.
  /// </summary>
  private sealed class NameContainsFilter
  {
    public string name;
    public NameContainsFilter() :
      base()
    {
    }
    internal bool Matches( DeviceParameter parameter)
    {
      // Relies on each parameter having a non-null Name.
      return parameter.Name!.ToLower ().Contains ( this.name);
    }
  }
}
}
