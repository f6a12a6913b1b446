/*
 * Registers an INTEGRITY console command that runs CheckDataIntegrity on device parameters and
 * prints each parameter beside its result. Execute narrows the set step by step. With no IO name
 * it checks every input and output of every IO collection on the host. With a collection name it
 * checks that collection's inputs and outputs, and an IO style narrows this to one slot. An IO
 * number narrows it to one IO, and a parameter name then picks one parameter by exact name. Each
 * failed lookup prints a message and stops; Display does the aligned printing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Parameter
{
/// <summary>
/// Supporting command to allow the user to validate the integrity of <see cref="T:PRIRORA.IODevice.Parameter.DeviceParameter" /> entries.
/// </summary>
public class IntegrityCheckCommand
{
  /// <summary>
  /// Host whose IO collections and slots each invocation searches; it is set once in the
  /// constructor.
  /// </summary>
  private readonly IHasDeviceIO deviceIOHost;

  public IntegrityCheckCommand( IHasDeviceIO deviceIOHost, CmdLevel cmdLevel)
  {
    this.deviceIOHost = deviceIOHost;
    cmdLevel.AddCmd( (CmdBase) new Cmd("INTEGRITY", string.Format( "Checks the integrity of device parameter values in {0}.", deviceIOHost), new CmdArgsDelegate( this.OnCommand), IntegrityCheckCommand.StandardArguments.ToArray<Argument>()));
  }

  /// <summary>
  /// Iterator that yields a new sequence on each enumeration. All four arguments are optional, and
  /// the deeper filters take effect only when the earlier ones are present.
  /// </summary>
  public static IEnumerable < Argument> StandardArguments
  {
    get
    {
      yield return CommandArgumentExtensions.BuildOptionalArgument( CommandArgument.DeviceIoName);
      yield return CommandArgumentExtensions.BuildOptionalArgument( CommandArgument.IoStyle);
      yield return CommandArgumentExtensions.BuildOptionalArgument( CommandArgument.IoNumber);
      yield return CommandArgumentExtensions.BuildOptionalArgument( CommandArgument.ParamName);
    }
  }

  /// <summary>
  /// Any exception from Execute is caught and only its message is printed, keeping the failure
  /// inside this command.
  /// </summary>
  private void OnCommand( UserArgumentValues args)
  {
    try
    {
      IntegrityCheckCommand.Execute( args, this.deviceIOHost);
    }
    catch ( Exception ex)
    {
      Console.WriteLine( "Encountered an error getting/setting device parameter values: {0}", ex.Message);
    }
  }

  public static void Execute( UserArgumentValues args, IHasDeviceIO deviceIOHost)
  {
    // Created up front but given a name and used only in the innermost branch.
    IntegrityCheckCommand.NameEqualsFilter nameFilter = new IntegrityCheckCommand.NameEqualsFilter();
    string s1;
    if ( !args.GetValueForArgument( CommandArgumentExtensions.NameString(CommandArgument.DeviceIoName), out s1))
    {
      // Null entries in the Inputs and Outputs lists are dropped by WhereNotNull before their
      // parameters are collected.
      IntegrityCheckCommand.Display( deviceIOHost.DeviceIOCollections.SelectMany < DeviceIOCollection, DeviceIO >( (Func<DeviceIOCollection, IEnumerable < DeviceIO >>) (collection => Enumerables.Flatten < DeviceIO >( new IEnumerable < DeviceIO >[] { collection.Inputs, collection.Outputs }))).WhereNotNull < DeviceIO >().SelectMany < DeviceIO, DeviceParameter >( (Func<DeviceIO, IEnumerable < DeviceParameter >>) (deviceIO => deviceIO.DeviceParameters)).ToArray < DeviceParameter >());
    }
    else
    {
      DeviceIOCollection? deviceIoCollection = deviceIOHost.GetDeviceIOCollection( s1);
      if ( deviceIoCollection == null)
      {
        Console.WriteLine( "Failed to find \"{0}\" in \"{1}\"", s1, deviceIOHost);
      }
      else
      {
        DeviceIOCollection.IoSlotId result;
        if ( !args.GetEnumValueForArgument < DeviceIOCollection.IoSlotId > ( CommandArgumentExtensions.NameString(CommandArgument.IoStyle), out result))
        {
          // A collection name without an IO style checks both the inputs and the outputs of that
          // one collection.
          IntegrityCheckCommand.Display( new IEnumerable < DeviceIO >[2]
          {
            deviceIoCollection.Inputs,
            deviceIoCollection.Outputs
          }.SelectMany < IEnumerable< DeviceIO >, DeviceParameter >( (Func<IEnumerable < DeviceIO >, IEnumerable < DeviceParameter >>) (deviceIOs => deviceIOs.WhereNotNull < DeviceIO >().SelectMany < DeviceIO, DeviceParameter >( (Func<DeviceIO, IEnumerable < DeviceParameter >>) (deviceIO => deviceIO.DeviceParameters)))).ToArray < DeviceParameter >());
        }
        else
        {
          // A null result means the collection has no array for that slot style.
          IEnumerable < DeviceIO >? deviceIo = deviceIoCollection.GetSlotIOArray( result);
          if ( deviceIo == null)
          {
            Console.WriteLine( "Failed to find \"{0}\" {1} in \"{2}\"", s1, result, deviceIOHost);
          }
          else
          {
            int result1;
            if ( !args.GetInt32ValueForArgument( CommandArgumentExtensions.NameString(CommandArgument.IoNumber), out result1))
            {
              IntegrityCheckCommand.Display( deviceIo.SelectMany < DeviceIO, DeviceParameter >( (Func<DeviceIO, IEnumerable < DeviceParameter >>) (deviceIO => deviceIO.DeviceParameters)).ToArray < DeviceParameter >());
            }
            else
            {
              // The single IO is fetched through the host by name, style and number rather than
              // from the slot array found above.
              DeviceIO? deviceIo1 = deviceIOHost.GetSlotIO( s1, result, result1);
              if ( deviceIo1 == null)
              {
                Console.WriteLine( "Failed to find \"{0}\" {1} {2} in \"{3}\"", s1, result, result1, deviceIOHost);
              }
              else
              {
                string s2;
                // The parameter name is read only at this depth, after an IO number has been
                // given. Matching is exact and case-sensitive, and the first match is used.
                if ( args.GetValueForArgument( CommandArgumentExtensions.NameString(CommandArgument.ParamName), out s2))
                {
                  nameFilter.name = s2;
                  DeviceParameter? deviceParameter = deviceIo1.DeviceParameters.FirstOrDefault < DeviceParameter >( new Func<DeviceParameter, bool>( nameFilter.Matches));
                  if ( deviceParameter == null)
                    Console.WriteLine( "Failed to find \"{0}\" in \"{1}\"", nameFilter.name, deviceIo1);
                  else
                    IntegrityCheckCommand.Display( deviceParameter);
                }
                else
                {
                  DeviceParameter[] array = deviceIo1.DeviceParameters.ToArray < DeviceParameter >();
                  // Only this branch reports an empty parameter list; the wider branches pass
                  // possibly empty arrays to Display, which then prints nothing.
                  if ( array.Length == 0)
                    Console.WriteLine( "No parameters associated with \"{0}\"", deviceIo1);
                  else
                    IntegrityCheckCommand.Display( array);
                }
              }
            }
          }
        }
      }
    }
  }

  public static void Display( params DeviceParameter[] deviceParameters)
  {
    // Each parameter's text and integrity result are computed once and kept, so CheckDataIntegrity
    // runs exactly once per parameter.
    var array = ((IEnumerable < DeviceParameter >) deviceParameters).Select( parameter => new { asString = parameter.ToString(), integrity = parameter.CheckDataIntegrity() }).ToArray();
    // This early return is required because Last throws on an empty sequence.
    if ( array.Length == 0)
      return;
    // The column width is the longest text plus one. For example, with texts of lengths 5 and 8
    // the width is 9, so the padding is 4 spaces and 1 space and the colons line up.
    int length = ((IEnumerable < string >) ((IEnumerable < string >) array.Select(entry => entry.asString)).OrderBy<string, int>((Func<string, int>) (text => text.Length))).Last<string>().Length + 1;
    foreach ( var entry in array)
    {
      Console.Write( entry.asString);
      Console.Write( new string( ' ', length - entry.asString.Length));
      Console.Write(": ");
      Console.WriteLine( entry.integrity);
    }
  }

  private sealed class NameEqualsFilter
  {
    public string name;
    public NameEqualsFilter() :
      base()
    {
    }
    internal bool Matches( DeviceParameter parameter)
    {
      // string.Equals(string) compares ordinally, so case and every character must match exactly.
      return parameter.Name!.Equals ( this.name);
    }
  }
}
}
