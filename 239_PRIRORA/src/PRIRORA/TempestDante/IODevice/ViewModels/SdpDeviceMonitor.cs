/*
 * Keeps a dictionary of SDP device view models keyed by device number, refreshed from the
 * per-console "SdpDeviceList" assigner function once Initialise has been called. Each list event
 * updates existing entries, adds new ones and drops numbers that are missing from the list. It
 * raises SdpDevicesChanged only if something changed. Name lookups take the same lock as the
 * updates and only answer for the "RTP SDP" classification. A lazily created shared instance is
 * offered through Instance, although the public constructor also allows separate instances.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
  /// <summary>
  /// Observes the state of the active SDP device registrations in the system and publishes the dictionary for them.
  /// </summary>
  public class SdpDeviceMonitor
  {
    public event EventHandler SdpDevicesChanged;

    /// <summary>
    /// The only classification that GetMatchingSdpDeviceViewModel answers for; it is compared with
    /// Equals.
    /// </summary>
    readonly static Classification Classification = new("RTP SDP", false);

    /// <summary>
    /// Locked on itself by both the list handler and the name lookup; the keys are the device
    /// numbers from the list event.
    /// </summary>
    readonly Dictionary<int, SdpDeviceViewModel> sdpDevices = new();

    [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
    public static SdpDeviceMonitor Instance
    {
      get { return instanceHolder.Value; }
    }

    /// <summary>
    /// Lazy with its default thread-safe mode creates the instance once, on the first read of
    /// Instance.
    /// </summary>
    readonly static Lazy<SdpDeviceMonitor> instanceHolder = new(() => new());

    public SdpDeviceMonitor()
    {
      // empty
    }

    /// <summary>
    /// The dictionary stays empty until this registration delivers a device list.
    /// </summary>
    public void Initialise()
    {
      var eventAssigner = new AutoEventAssignerControl("SdpDeviceListMonitor");
      eventAssigner.DisplayChanged += OnSdpDeviceListChanged;

      Assigner.TheAssigner.AssignById(
                  eventAssigner,
                  new NetworkFunctionId(
                    name: "SdpDeviceList",
                    AssignerRegularity.PerConsole,
                    AssignerRegularityHelper.Min(AssignerRegularity.PerConsole),
                    0,
                    location: AssignerFunctionLocation.AudioServer
                    )
                  );
    }

    public SdpDeviceViewModel GetMatchingSdpDeviceViewModel(Classification classification, string name)
    {
      // The matcher holds the requested name, and Matches compares it with string Equals, which is
      // an ordinal, case-sensitive comparison.
      var matcher = new NameMatcher();
      matcher.name = name;

      // Any other classification returns null without taking the lock.
      if (!classification.Equals(Classification))
        return null;

      lock (sdpDevices)
      {
        // Returns null when no name matches; when several devices share a name, the first one in
        // dictionary enumeration order wins.
        return sdpDevices.Values.FirstOrDefault(matcher.Matches);
      }
    }

    #region EventHandlers

    private void OnSdpDeviceListChanged(object sender, ValueEventArgs e)
    {
      // Event arguments of any other type are ignored.
      if (e is SdpDeviceListValueEventArgs listArgs)
      {
        var isUpdated = false;

        // A null list leaves the dictionary untouched and raises nothing, whereas an empty list
        // removes every entry below.
        if (listArgs.SdpDeviceInformationValue is not null)
        {
          lock (sdpDevices)
          {
            foreach (var (sdpDeviceNum, sdpDeviceInfo) in listArgs.SdpDeviceInformationValue)
            {
              //device has already been added to the list, so just update it. Otherwise add it.
              if (sdpDevices.TryGetValue(sdpDeviceNum, out var value))
              {
                // Update returns true when any field differs, and the OR keeps a true result from
                // earlier devices.
                isUpdated |= value.Update(sdpDeviceInfo);
              }
              else
              {
                var vm = new SdpDeviceViewModel();
                // The result of Update is not needed here, because a new device always counts as a
                // change.
                vm.Update(sdpDeviceInfo);

                // If a number appears twice in one list, its second occurrence finds this entry
                // and updates it instead of adding it again.
                sdpDevices.Add(sdpDeviceNum, vm);
                isUpdated = true;
              }
            }

            //Device may have been removed from the list so check through the dictionary keys to find which ones 
            //are no longer in the list and remove them
            var itemNumbers = listArgs.SdpDeviceInformationValue.Select(pair => pair.Item1);
            // ToArray takes the keys before removal so the dictionary is not modified while it is
            // being enumerated.
            var keysToRemove = sdpDevices.Keys.Except(itemNumbers).ToArray();

            foreach (var key in keysToRemove)
            {
              sdpDevices.Remove(key);
            }

            // For example, with entries {1,2,3} and a list of {1,3}, key 2 is removed and
            // isUpdated becomes true even if 1 and 3 are unchanged.
            isUpdated |= keysToRemove.Length > 0;
          }
        }

        // The event is raised after the lock has been released.
        if (isUpdated)
        {
          OnSdpDevicesChanged();
        }
      }
    }

    #endregion

    #region Event Raisers

    private void OnSdpDevicesChanged()
    {
      // Handlers run synchronously on the thread that delivered the list event.
      SdpDevicesChanged?.Invoke(this, EventArgs.Empty);
    }
    #endregion

    sealed class NameMatcher
    {
      public string name;

      internal bool Matches(SdpDeviceViewModel incomingData)
      {
        // The device's own name is the receiver of the case-sensitive ordinal comparison.
        return incomingData.Name.Equals(name);
      }
    }
  }
}
