/*
 * Describes the OSC interface of one fixed device type: preset ports, a read-only device name and
 * a fixed table of parameters under a single address prefix. Source positions for four mapping
 * areas each have an X and a Y parameter with its own single-axis address, and both axes of an
 * area also share one combined xy address. PreconfigureOscAddressSettings copies the whole
 * parameter table, with any combined address, into the given device settings.
 * GetSoundObjectPositionParameterId turns an axis and a mapping area into the matching position
 * parameter id. All tables are static and built once, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl.ParameterIds;

namespace PRIRORA.OscControl.Assigner 
{
  public class DbSoundscapeOscProtocol : IOscProtocol 
  {
    /// <summary>
    /// Every address in this file is built on this prefix, so changing it moves all parameters at
    /// once.
    /// </summary>
    private const string AddressPrefix = "/dbaudio1";

    public OscDeviceType DeviceType { get; } = OscDeviceType.DbSoundscape;

    /// <summary>
    /// These port values are only defaults: IncomingPortIsReadonly and HostRxPortIsReadonly have no
    /// initializer and stay false, so both ports remain editable.
    /// </summary>
    public int? DefaultIncomingPort { get; } = 50011;

    public int? DefaultHostRxPort { get; } = 50010;

    /// <summary>
    /// The name is fixed to DefaultName for this device type, while the generic protocol leaves it
    /// editable.
    /// </summary>
    public bool DeviceNameIsReadonly { get; } = true;

    public string DefaultName { get; } = "d&b Soundscape";

    /// <summary>
    /// Range shared by all eight position parameters; spread, send gain and delay set their own
    /// ranges in s_parameterData.
    /// </summary>
    private const float Min = -700.0f;
    private const float Max = 700.0f;

    private static readonly string s_sourcePositionPrefix = AddressPrefix + "/coordinatemapping/source_position_";

    /// <summary>
    /// One combined address serves two parameters, the X and the Y of the same mapping area.
    /// </summary>
    private static readonly string s_xy1CombinedAddress = s_sourcePositionPrefix + "xy/1/*";
    private static readonly string s_xy2CombinedAddress = s_sourcePositionPrefix + "xy/2/*";
    private static readonly string s_xy3CombinedAddress = s_sourcePositionPrefix + "xy/3/*";
    private static readonly string s_xy4CombinedAddress = s_sourcePositionPrefix + "xy/4/*";
    /// <summary>
    /// The third argument is the axis slot within the combined xy address: 0 for X, 1 for Y. The
    /// second is the id within ParameterType.BoundedRealStraightThroughParameter, 0 to 7 here, two per mapping area.
    /// </summary>
    public static readonly AliasedDeviceParameterId XPosition1 = new AliasedDeviceParameterId(ParameterType.BoundedRealStraightThroughParameter, 0, 0);
    public static readonly AliasedDeviceParameterId YPosition1 = new AliasedDeviceParameterId(ParameterType.BoundedRealStraightThroughParameter, 1, 1);
    public static readonly AliasedDeviceParameterId XPosition2 = new AliasedDeviceParameterId(ParameterType.BoundedRealStraightThroughParameter, 2, 0);
    public static readonly AliasedDeviceParameterId YPosition2 = new AliasedDeviceParameterId(ParameterType.BoundedRealStraightThroughParameter, 3, 1);
    public static readonly AliasedDeviceParameterId XPosition3 = new AliasedDeviceParameterId(ParameterType.BoundedRealStraightThroughParameter, 4, 0);
    public static readonly AliasedDeviceParameterId YPosition3 = new AliasedDeviceParameterId(ParameterType.BoundedRealStraightThroughParameter, 5, 1);
    public static readonly AliasedDeviceParameterId XPosition4 = new AliasedDeviceParameterId(ParameterType.BoundedRealStraightThroughParameter, 6, 0);
    public static readonly AliasedDeviceParameterId YPosition4 = new AliasedDeviceParameterId(ParameterType.BoundedRealStraightThroughParameter, 7, 1);

    public static readonly DeviceParameterId Spread = new DeviceParameterId(ParameterType.Real, 8);
    public static readonly DeviceParameterId EnspaceSend = new DeviceParameterId(ParameterType.Real, 9);
    /// <summary>
    /// Delay is the only integer parameter; its table entry uses IntegerData with a range of 0 to
    /// 2.
    /// </summary>
    public static readonly DeviceParameterId Delay = new DeviceParameterId(ParameterType.IntegerParameter, 0);

    /// <summary>
    /// Only the eight position ids appear here, so every other id gets a null combined address in
    /// PreconfigureOscAddressSettings.
    /// </summary>
    private static readonly Dictionary<DeviceParameterId, string> s_combinedAddressByParameterId = new Dictionary<DeviceParameterId, string>
    {
      {(DeviceParameterId)XPosition1, s_xy1CombinedAddress},
      {(DeviceParameterId)YPosition1, s_xy1CombinedAddress},
      {(DeviceParameterId)XPosition2, s_xy2CombinedAddress},
      {(DeviceParameterId)YPosition2, s_xy2CombinedAddress},
      {(DeviceParameterId)XPosition3, s_xy3CombinedAddress},
      {(DeviceParameterId)YPosition3, s_xy3CombinedAddress},
      {(DeviceParameterId)XPosition4, s_xy4CombinedAddress},
      {(DeviceParameterId)YPosition4, s_xy4CombinedAddress},
    };

    private static readonly Dictionary<DeviceParameterId, OscDeviceParameterData> s_parameterData = new Dictionary<DeviceParameterId, OscDeviceParameterData>
    {
      {(DeviceParameterId)XPosition1, new OscDeviceParameterData("X-Position 1", s_sourcePositionPrefix + "x/1/*", ((DeviceParameterId)XPosition1).ParameterType, OscDataType.FloatData, LedColourType.NotSet,  Min, Max)},
      {(DeviceParameterId)YPosition1, new OscDeviceParameterData("Y-Position 1", s_sourcePositionPrefix + "y/1/*", ((DeviceParameterId)YPosition1).ParameterType, OscDataType.FloatData, LedColourType.NotSet,  Min, Max)},
      {(DeviceParameterId)XPosition2, new OscDeviceParameterData("X-Position 2", s_sourcePositionPrefix + "x/2/*", ((DeviceParameterId)XPosition2).ParameterType, OscDataType.FloatData, LedColourType.NotSet,  Min, Max)},
      {(DeviceParameterId)YPosition2, new OscDeviceParameterData("Y-Position 2", s_sourcePositionPrefix + "y/2/*", ((DeviceParameterId)YPosition2).ParameterType, OscDataType.FloatData, LedColourType.NotSet,  Min, Max)},
      {(DeviceParameterId)XPosition3, new OscDeviceParameterData("X-Position 3", s_sourcePositionPrefix + "x/3/*", ((DeviceParameterId)XPosition3).ParameterType, OscDataType.FloatData, LedColourType.NotSet, Min, Max)},
      {(DeviceParameterId)YPosition3, new OscDeviceParameterData("Y-Position 3", s_sourcePositionPrefix + "y/3/*", ((DeviceParameterId)YPosition3).ParameterType, OscDataType.FloatData, LedColourType.NotSet,  Min, Max)},
      {(DeviceParameterId)XPosition4, new OscDeviceParameterData("X-Position 4", s_sourcePositionPrefix + "x/4/*", ((DeviceParameterId)XPosition4).ParameterType, OscDataType.FloatData, LedColourType.NotSet,  Min, Max)},
      {(DeviceParameterId)YPosition4, new OscDeviceParameterData("Y-Position 4", s_sourcePositionPrefix + "y/4/*", ((DeviceParameterId)YPosition4).ParameterType, OscDataType.FloatData, LedColourType.NotSet,  Min, Max)},
      {Spread, new OscDeviceParameterData("Spread", AddressPrefix + "/positioning/source_spread/*", Spread.ParameterType, OscDataType.FloatData, LedColourType.NotSet, 0.0f, 1.0f)},
      {EnspaceSend, new OscDeviceParameterData("Enspace Send", AddressPrefix + "/matrixinput/reverbsendgain/*", EnspaceSend.ParameterType, OscDataType.FloatData, LedColourType.NotSet, -120.0f, 24.0f)},
      {Delay, new OscDeviceParameterData("Delay", AddressPrefix + "/positioning/source_delaymode/*", Delay.ParameterType, OscDataType.IntegerData, LedColourType.NotSet, 0, 2)}
    };

    /// <summary>
    /// Reverse lookup used by GetSoundObjectPositionParameterId, covering the eight pairs of axis X
    /// or Y with areas 1 to 4.
    /// </summary>
    private static Dictionary<DbParameterIdCompositeKey, DeviceParameterId> s_parameterIdsByObjectPositionByMappingArea =                                      new Dictionary<DbParameterIdCompositeKey, DeviceParameterId>
    {
      {new DbParameterIdCompositeKey(DbSoundscapeAxis.X, DbSoundscapeMappingArea.Area1),   (DeviceParameterId)XPosition1},
      {new DbParameterIdCompositeKey(DbSoundscapeAxis.X, DbSoundscapeMappingArea.Area2),   (DeviceParameterId)XPosition2},
      {new DbParameterIdCompositeKey(DbSoundscapeAxis.X, DbSoundscapeMappingArea.Area3), (DeviceParameterId)XPosition3},
      {new DbParameterIdCompositeKey(DbSoundscapeAxis.X, DbSoundscapeMappingArea.Area4),  (DeviceParameterId)XPosition4},
      {new DbParameterIdCompositeKey(DbSoundscapeAxis.Y, DbSoundscapeMappingArea.Area1),   (DeviceParameterId)YPosition1},
      {new DbParameterIdCompositeKey(DbSoundscapeAxis.Y, DbSoundscapeMappingArea.Area2),   (DeviceParameterId)YPosition2},
      {new DbParameterIdCompositeKey(DbSoundscapeAxis.Y, DbSoundscapeMappingArea.Area3), (DeviceParameterId)YPosition3},
      {new DbParameterIdCompositeKey(DbSoundscapeAxis.Y, DbSoundscapeMappingArea.Area4),  (DeviceParameterId)YPosition4}
    };

    /// <summary>
    /// Deriving from Tuple gives value equality and hashing over axis and area, so a freshly built
    /// key finds the entry stored under an equal key.
    /// </summary>
    internal sealed class DbParameterIdCompositeKey : Tuple<DbSoundscapeAxis, DbSoundscapeMappingArea>
    {
      public DbParameterIdCompositeKey(DbSoundscapeAxis dbSoundscapeAxis, DbSoundscapeMappingArea mappingArea)
        : base(dbSoundscapeAxis, mappingArea)
      {
      }

      public DbSoundscapeAxis DbSoundscapeAxis => Item1;

      public DbSoundscapeMappingArea MappingArea => Item2;
    }

    /// <summary>
    /// This id is not in s_parameterData, so PreconfigureOscAddressSettings never registers an
    /// address for it.
    /// </summary>
    public static readonly DeviceParameterId SetPathEnableInt = new DeviceParameterId(ParameterType.ToggleSwitch, 0);

    public bool IncomingPortIsReadonly { get; }

    public bool HostRxPortIsReadonly { get; }

    /// <summary>
    /// With no initializer this is false, so custom addresses are not offered for this device type.
    /// </summary>
    public bool CustomAddressesAllowed { get; }

    /// <summary>
    /// Never here, while the generic protocol uses Optional.
    /// </summary>
    public ParameterEchoBehaviour ParameterEchoBehaviour { get; } = ParameterEchoBehaviour.Never;

    public void PreconfigureOscAddressSettings(OscDeviceSettings oscDeviceSettings)
    {
      // Each call passes every table entry to AddParameterSettings again, so calling it twice on
      // the same settings adds each id twice.
      foreach (var kvp in s_parameterData)
      {
        var deviceParameterId = kvp.Key;
        var oscDeviceParameterData = kvp.Value;
        // TryGetValue leaves combinedAddress null when no entry exists, so spread, send gain and
        // delay are added with a null combined address.
        s_combinedAddressByParameterId.TryGetValue(deviceParameterId, out var combinedAddress);
        oscDeviceSettings.AddParameterSettings(deviceParameterId, oscDeviceParameterData.DataType, oscDeviceParameterData.Address, oscDeviceParameterData.Min, oscDeviceParameterData.Max, combinedAddress);
      }
    }

    /// <summary>
    /// Returns null rather than throwing for an axis and area pair that has no entry, so callers
    /// must check the result.
    /// </summary>
    public static DeviceParameterId GetSoundObjectPositionParameterId(DbSoundscapeAxis dbSoundscapeAxis, DbSoundscapeMappingArea mappArea)
    {
      var key = new DbParameterIdCompositeKey(dbSoundscapeAxis, mappArea);
      return s_parameterIdsByObjectPositionByMappingArea.TryGetValue(key, out var deviceParameterId) ? deviceParameterId : null;
    }
  }
}
