/*
 * Keeps, for each of five path regularities, one assigner function per regular that publishes the
 * OSC device indices a path may choose from. A device is listed when its type is not in that
 * regularity's exclusion set, and the list is ordered by display index. Assigning a Sigma or
 * Spacemap device to an OSC control path adds its type to the per-control-path exclusions, and
 * unassigning can lift it again, so other control paths stop or resume offering it. Lists are
 * resent after such changes and whenever any device registers. All mutable state is guarded by
 * syncRoot.
 */
namespace PRIRORA.AudioServer.OscControl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.OSC;
    using PRIRORA.OscControl;
    using PRIRORA.OscControl.Assigner;
    using PRIRORA.UtilsLib;

    using AudioServer;

    using AudioServer.OscControl.Project;

    public class OscDeviceAvailabilityByPathRegularityFunctions : Singleton<OscDeviceAvailabilityByPathRegularityFunctions>
    {
        public OscDeviceAvailabilityByPathRegularityFunctions()
        {
            OscDevices.Instance.OscDeviceRegistered += OnOscDeviceRegistered;

            availableDeviceIndicesFunctions = new Dictionary<AssignerRegularity, List<ReadonlyIntListAssignerFunction>>(
                pathRegularities.Length);

            foreach (var item in pathRegularities)
            {
                var functions = new List<ReadonlyIntListAssignerFunction>();

                // The list is computed once per regularity, and the same list object is passed to
                // every function of that regularity.
                var deviceIndices = GetAvailableDeviceIndices(item);

                foreach (var regular in AssignerRegularityHelper.AllRegulars(item))
                {
                    functions.Add(
                        new ReadonlyIntListAssignerFunction("AvailableOscDeviceIndices", item, regular, 0, deviceIndices, LedColourType.NotSet));
                }

                availableDeviceIndicesFunctions[item] = functions;
            }
        }

        /// <summary>
        /// Only these regularities get functions. Each one also needs an entry in
        /// excludedDeviceTypes, or GetAvailableDeviceIndices fails its assertion.
        /// </summary>
        private static readonly AssignerRegularity[] pathRegularities =
        {
            AssignerRegularity.PerOscControlPath,
            AssignerRegularity.PerChan,
            AssignerRegularity.PerMaster,
            AssignerRegularity.PerDawChan,
            AssignerRegularity.PerStem
        };

        /// <summary>
        /// Sigma may sit on several control paths: every regular goes into x850Regulars, but only
        /// the first Sigma assignment changes the exclusion set, stores the index and resends. For
        /// example, Sigma on regular 3 and then on regular 5 stores an index for 3 only. Spacemap
        /// is allowed on one path at a time, as the assertion states, and always resends. Other
        /// device types change nothing. Because Dictionary.Add throws on a duplicate key, the
        /// regular must not already have a stored index.
        /// </summary>
        public void DeviceAssignedToOscControlPath(int regular, OscDeviceType deviceType, int deviceIndexFunctionValue)
        {
            bool changed = false;

            lock (syncRoot)
            {
                var excludedTypes = excludedDeviceTypes[AssignerRegularity.PerOscControlPath];

                if (deviceType == OscDeviceType.Sigma)
                {
                    x850Regulars.Add(regular);

                    if (excludedTypes.Add(OscDeviceType.Sigma))
                    {
                        changed = true;
                    }
                }
                else if (deviceType == OscDeviceType.Spacemap)
                {
                    PriroraAssert.Assert(!oscControlPathRegularAssignedToSpacemap.HasValue, "m_oscControlPathRegularAssignedToSpacemap should be null.");
                    oscControlPathRegularAssignedToSpacemap = regular;
                    excludedTypes.Add(OscDeviceType.Spacemap);

                    changed = true;
                }

                if (changed)
                {
                    this.deviceIndexByRegular.Add(regular, deviceIndexFunctionValue);

                    SendAvailableDeviceIndices(AssignerRegularity.PerOscControlPath);
                }
            }
        }

        /// <summary>
        /// For Sigma, a resend happens when the regular had a stored index or when the last Sigma
        /// regular leaves, which also lifts the exclusion. With Sigma on 3 (stored) and 5,
        /// unassigning 5 changes nothing. Unassigning 3 next removes its index, lifts the exclusion
        /// and resends. Spacemap always clears the single slot and its exclusion.
        /// </summary>
        public void DeviceUnassignedFromOscControlPath(int regular, OscDeviceType deviceType, int deviceIndexFunctionValue)
        {
            bool changed = false;

            lock (syncRoot)
            {
                var excludedTypes = excludedDeviceTypes[AssignerRegularity.PerOscControlPath];

                if (deviceType == OscDeviceType.Sigma)
                {
                    x850Regulars.Remove(regular);

                    if (this.deviceIndexByRegular.Remove(regular))
                    {
                        changed = true;
                    }

                    if (!x850Regulars.Any())
                    {
                        excludedTypes.Remove(OscDeviceType.Sigma);
                        changed = true;
                    }
                }
                else if (deviceType == OscDeviceType.Spacemap)
                {
                    this.oscControlPathRegularAssignedToSpacemap = null;
                    excludedTypes.Remove(OscDeviceType.Spacemap);

                    changed = true;
                }

                if (changed)
                {
                    // In the Sigma case this second removal finds nothing, because the branch
                    // above already removed the entry.
                    this.deviceIndexByRegular.Remove(regular);

                    SendAvailableDeviceIndices(AssignerRegularity.PerOscControlPath);
                }
            }
        }

        /// <summary>
        /// Returns true only when the regularity has an exclusion set and the type is not in it.
        /// Unknown regularities give false. For PerOscControlPath the answer changes as Sigma and
        /// Spacemap are assigned and unassigned.
        /// </summary>
        public bool DeviceTypeIsValidForPathRegularity(OscDeviceType deviceType, AssignerRegularity regularity)
        {
            lock (syncRoot)
            {
                if (excludedDeviceTypes.TryGetValue(regularity, out var set)
                    && !set.Contains(deviceType))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Every registration refreshes the lists of all five regularities, under the lock so that
        /// assignment changes cannot interleave with the refresh.
        /// </summary>
        private void OnOscDeviceRegistered(object sender, EventArgs e)
        {
            lock (syncRoot)
            {
                foreach (var item in availableDeviceIndicesFunctions)
                {
                    SendAvailableDeviceIndices(item.Key);
                }
            }
        }

        /// <summary>
        /// Called from the constructor and from inside sections that already hold syncRoot. Monitor
        /// locks are re-entrant, so the nested lock on the same thread does not block.
        /// </summary>
        private List<int> GetAvailableDeviceIndices(AssignerRegularity regularity)
        {
            HashSet<OscDeviceType> excludedTypes;

            lock (syncRoot)
            {
                // The set is copied under the lock; the copy is then read outside the lock while
                // the device settings are queried.
                if (!excludedDeviceTypes.TryGetValue(regularity, out excludedTypes))
                {
                    PriroraAssert.Fail($"Invalid AssignerRegularity: there are no valid device types for {regularity}");
                    return null;
                }

                excludedTypes = new HashSet<OscDeviceType>(excludedTypes);
            }

            // Example: device A (index 4, display 2, Sigma) and device B (index 7, display 1,
            // another type). Under PerChan, which excludes Sigma, the list is [7]. Under
            // PerOscControlPath before any assignment, the list is [7, 4].
            return
                new List<int>(
                    Singleton<OscDeviceSettingsManager>
                        .Instance.GetDevicesSettings().OscDevices
                        .Where(x => !excludedTypes.Contains(x.DeviceType))
                        .OrderBy(x => x.DeviceDisplayIndex)
                        .Select(x => x.DeviceIndex))
                    .ToList();
        }

        /// <summary>
        /// A function whose regular has a stored value receives that value first, followed by the
        /// available list. For example, stored 9 and available [7, 4] give [9, 7, 4]. Because the
        /// assigned type is now excluded from per-control-path lists, prepending keeps the value in
        /// the list of the path that holds it. Other functions receive the list unchanged.
        /// </summary>
        private void SendAvailableDeviceIndices(AssignerRegularity regularity)
        {
            var deviceIndices = GetAvailableDeviceIndices(regularity);

            availableDeviceIndicesFunctions[regularity].ForEach(function =>
                {
                    if (this.deviceIndexByRegular.ContainsKey(function.Regular))
                    {
                        var values = new List<int>
                            {
                               { this.deviceIndexByRegular[function.Regular] }
                            };

                        values.AddRange(deviceIndices);

                        function.SendValue(values);
                    }
                    else
                    {
                        function.SendValue(deviceIndices);
                    }
                });
        }

        /// <summary>
        /// Guards the exclusion sets, deviceIndexByRegular, x850Regulars and the Spacemap slot.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Device types never offered for each regularity. Only the PerOscControlPath set changes
        /// at runtime. Repeated Sigma entries collapse, because a HashSet keeps one copy.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, HashSet<OscDeviceType>> excludedDeviceTypes =
            new Dictionary<AssignerRegularity, HashSet<OscDeviceType>>
            {
                {
                    AssignerRegularity.PerMaster,
                    new HashSet<OscDeviceType>
                    {
                        OscDeviceType.Sigma,
                        OscDeviceType.Sigma,
                        OscDeviceType.Spacemap,
                        OscDeviceType.LogicProBridge,
                    }
                },
                {
                    AssignerRegularity.PerDawChan,
                    new HashSet<OscDeviceType>
                    {
                        OscDeviceType.Sigma,
                    }
                },
                {
                    AssignerRegularity.PerStem,
                    new HashSet<OscDeviceType>
                    {
                        OscDeviceType.Sigma,
                        OscDeviceType.Sigma,
                        OscDeviceType.Spacemap,
                        OscDeviceType.LogicProBridge,
                    }
                },
                {
                    AssignerRegularity.PerChan,
                    new HashSet<OscDeviceType>
                    {
                        OscDeviceType.Sigma,
                    }
                },
                {
                    AssignerRegularity.PerOscControlPath,
                    new HashSet<OscDeviceType>
                    {
                        OscDeviceType.LogicProBridge,
                    }
                }
            };

        private readonly Dictionary<AssignerRegularity, List<ReadonlyIntListAssignerFunction>> availableDeviceIndicesFunctions;

        /// <summary>
        /// Keyed by regular number alone, not by regularity, so SendAvailableDeviceIndices matches
        /// it against the regular of any function it sends.
        /// </summary>
        private readonly Dictionary<int, int> deviceIndexByRegular = new Dictionary<int, int>();
        /// <summary>
        /// Control-path regulars currently holding a Sigma device. The Sigma exclusion stays in
        /// place while any remain.
        /// </summary>
        private readonly HashSet<int> x850Regulars = new HashSet<int>();

        /// <summary>
        /// The single control-path regular holding the Spacemap, or null when none does.
        /// </summary>
        private int? oscControlPathRegularAssignedToSpacemap;
    }
}
