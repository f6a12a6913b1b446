/*
 * Source translator for the "Dante" device type that maps between a network address and a source
 * given by channel id, device name and type. ChangeCommand finds the driver whose host matches the
 * address and locates the input channel with that exact address. It then formats the channel
 * number, prefixing the subhost description when the subhost is not the driver's default.
 * UncheckAssembly reverses this: it strips a " (Comp)" suffix, picks a driver by name whose
 * compensated classification agrees with the suffix, parses the channel id and returns that
 * input's address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

#pragma warning disable 1591

namespace PatchRouting
{
  internal class ProjectCollectionSymbolSite : MemorySetSymbolSite
  {
    private const string DeviceType = "Dante";
    private const string CompensatedSuffix = " (Comp)";

    private readonly SubHostId[] supportedSubHosts = { SubHostId.BoxInput, SubHostId.BoxOutput };
    /// <summary>
    /// Classification names that mark a driver as compensated. Such drivers are exported with "
    /// (Comp)" appended to their name, and import uses the suffix to choose between drivers of the
    /// same name.
    /// </summary>
    private readonly string[] compensatedClassifications = { "8 I/O Dante Stage Box (Compensated)", "16 In Dante Stage Box (Compensated)" };

    public string[] ConnectNode => new[] { DeviceType };

    private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("DanteSourceTranslator");

    private IEnumerable<DanteDeviceDriver> FindDriversByName(string name)
    {
      return DeviceDriverLookup.Instance.GetDeviceDrivers(name, false);
    }

    /// <summary>
    /// The default subhost is the first of BoxInput and BoxOutput, in array order, whose IO
    /// collection has at least one input. A null collection or input list counts as empty.
    /// </summary>
    private SubHostId? FindSupportedSubHost(DanteDeviceDriver driver)
    {
      PriroraAssert.Assert(driver != null);
      foreach (SubHostId subHost in supportedSubHosts)
          if (driver.GetDeviceIOCollection(subHost)?.Inputs?.Any() == true)
          return subHost;
      Tracer.TraceEvent(TraceEventType.Error, 0, "Device Driver has no channels of supported types (Type: \"{0}\"; Name: \"{1}\")", driver.DanteDeviceClassification.UserFriendlyName, driver.Name);

      return null;
    }

    private IEnumerable<DanteDeviceDriver> FindDriversByHost(ushort host)
    {
      // Matches on host only. The channel within the device is found later by full address.
      return DeviceDriverLookup.Instance.AllDevices.Where(danteDevice => danteDevice.NetHost.Address.Host == host);
    }

    /// <summary>
    /// Default subhost gives "5"; any other subhost gives its description followed by a space and
    /// the number.
    /// </summary>
    private String FormatChannelId(Int32 number, SubHostId subHost, SubHostId defaultSubHost)
    {
      String prefix = defaultSubHost == subHost ? String.Empty : subHost.ToDescription();
      StringBuilder channelId = new StringBuilder();

      if (!String.IsNullOrEmpty(prefix))
      {
        channelId.Append(prefix).Append(' ');
      }

      channelId.Append(number);
      return channelId.ToString();
    }

    /// <summary>
    /// Inverse of FormatChannelId: "5" gives 5 on the default subhost, and "X 5" hands "X" to
    /// TryGetEnumValue. Only the first and last space-separated parts are read, and a lone part
    /// leaves subHost at the default.
    /// </summary>
    private Boolean TryParseChannelId(String channelId, SubHostId defaultSubHost, out Int32 number, out SubHostId subHost)
    {
      subHost = defaultSubHost;
      String[] parts = channelId.Split(' ');
      String subHostText = parts.Length == 1 ? null : parts.First();
      String numberText = parts.Last();

      if (!Int32.TryParse(numberText, out number))
      {
        Tracer.TraceEvent(TraceEventType.Error, 0, "Cannot parse channel number from \"{0}\" (ID: \"{1}\")", numberText, channelId);

        return false;
      }

      if (!String.IsNullOrEmpty(subHostText) && !subHostText.TryGetEnumValue(out subHost))
      {
        Tracer.TraceEvent(TraceEventType.Error, 0, "Cannot parse channel SubHost from \"{0}\" (ID: \"{1}\")", subHostText, channelId);

        return false;
      }

      return true;
    }

    public PluginSiteSymbolSite ChangeCommand(Address address, out String error)
    {
      error = null;
      DanteDeviceDriver driver = FindDriversByHost(address.Host).FirstOrDefault();

      if (driver == null)
      {
        Tracer.TraceEvent(TraceEventType.Information, 0, "No Device Driver found (Address: \"{0}\")", address);
        return null;
      }

      // UncheckAssembly strips this suffix and checks it against the classification again on
      // import.
      Boolean isCompensated = compensatedClassifications.Contains(driver.DanteDeviceClassification.Name);

      String deviceName = driver.Name + (isCompensated ? CompensatedSuffix : String.Empty);

      // The default subhost only decides whether the id gets a prefix. The channel itself is
      // looked up on the address's own subhost.
      SubHostId? defaultSubHost = FindSupportedSubHost(driver);

      if (!defaultSubHost.HasValue)
      {
        Tracer.TraceEvent(TraceEventType.Warning, 0, "Device Driver incompatible with translator (Address: \"{0}\", Type: \"{1}\")", address, driver.DanteDeviceClassification.UserFriendlyName);
        return null;
      }

      // Assumes the address subhost holds inputs; a missing IO collection is logged and yields null.
      var subHost = (SubHostId)address.SubHost;
      var deviceIOCollection = driver.GetDeviceIOCollection(subHost);
      if (deviceIOCollection?.Inputs == null)
      {
        Tracer.TraceEvent(TraceEventType.Error, 0, "No {0} channels on \"{1}\" (Address: \"{2}\")", subHost, driver.DanteDeviceClassification.UserFriendlyName, address);
        return null;
      }
      var deviceIOs = deviceIOCollection.Inputs.ToList();
      // The channel is matched by full address equality. FindIndex gives -1 when nothing matches,
      // which leaves deviceIO null and leads to the error trace below.
      Int32 num = deviceIOs.FindIndex(danteIo => danteIo.ParameterisedNetDomain.Address.Equals(address));
      DeviceIO deviceIO = num >= 0 ? deviceIOs.ElementAtOrDefault(num) : null;

      if (deviceIO == null)
      {
        Tracer.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve {0} channel {1} from \"{2}\" (Address: \"{3}\")", subHost, num, driver.DanteDeviceClassification.UserFriendlyName, address);

        return null;
      }

      // Example: input number 3 on the default subhost gives id "3". On another subhost the id is
      // that subhost's description, a space, then 3.
      return new PluginSiteSymbolSite(FormatChannelId(deviceIO.Number, subHost, defaultSubHost.Value), deviceName, DeviceType);
    }

    public Address? UncheckAssembly(PluginSiteSymbolSite source, out String error)
    {
      error = null;

      if (!ConnectNode.Contains(source.Type))
      {
        Tracer.TraceEvent(TraceEventType.Information, 0, "Device Type not supported (Type: \"{0}\")", source.Type);

        return null;
      }

      var hasCompTag = source.Name.EndsWith(CompensatedSuffix);
      // Only the last occurrence is removed, so "Box (Comp)" becomes "Box".
      var deviceName = hasCompTag ? source.Name.Remove(source.Name.LastIndexOf(CompensatedSuffix, StringComparison.Ordinal)) : source.Name;
      // A name with the suffix accepts only a compensated driver, and a name without it only an
      // uncompensated one. The first match in lookup order wins. This is the only failure that
      // sets error, so it is the only one the caller posts to the status bar.
      DanteDeviceDriver driver = FindDriversByName(deviceName).FirstOrDefault(dev => hasCompTag == compensatedClassifications.Contains(dev.DanteDeviceClassification.Name));

      if (driver == null)
      {
        Tracer.TraceEvent(TraceEventType.Information, 0, "No Device Driver found (Name: \"{0}\")", source.Name);
        error = source.Name + " not found";

        return null;
      }

      SubHostId? defaultSubHost = FindSupportedSubHost(driver);

      if (!defaultSubHost.HasValue)
      {
        Tracer.TraceEvent(TraceEventType.Warning, 0, "Device Driver incompatible with translator (Name: \"{0}\", Type: \"{1}\")", source.Name, driver.DanteDeviceClassification.UserFriendlyName);

        return null;
      }

      if (!TryParseChannelId(source.Id, defaultSubHost.Value, out Int32 channelNumber, out SubHostId subHost))
      {
        Tracer.TraceEvent(TraceEventType.Error, 0, "Failed to parse ChannelID \"{0}\"", source.Id);

        return null;
      }

      // On import the channel is matched by its Number on the subhost parsed from the id, whereas
      // export matched it by address.
      IEnumerable<DeviceIO> deviceIOs = driver.GetDeviceIOCollection(subHost).Inputs.ToList();
      DeviceIO subHostIo = deviceIOs.FirstOrDefault(danteIo => danteIo.Number == channelNumber);

      if (subHostIo == null)
      {
        Tracer.TraceEvent(TraceEventType.Error, 0, "Failed to retrieve {0} channel {1} from \"{2}\" (Name: \"{3}\")", subHost, channelNumber, driver.DanteDeviceClassification.UserFriendlyName, source.Name);
        return null;
      }

      return subHostIo.ParameterisedNetDomain.Address;
    }
  }
}
