/*
 * Extension methods that capture device parameters and IO channel settings as snapshots and apply
 * them back. Parameter capture keeps only entries with a non-null, snapshottable, writable value
 * and keys them by the parameter id; `ApplySnapshot` matches those keys back to parameters and
 * requests the stored values. Channel settings are nested by sub-host, then IO style, then channel
 * number. `AddSnapshotsOfChannels` writes into that nesting through `Update` callbacks, and
 * `ApplySnapshotToChannels` walks it through `Access` callbacks. Both use `IoGroupsForSnapshots`,
 * so capture and restore cover the same IO styles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IODevice.Snapshotting
{
    #region IODevice Extensions

    public static class IoDeviceSnapshottingExtensions
    {
        #region Parameter Collection Extensions
        /// <summary>
        /// The filter is deferred, so it runs again each time the result is enumerated. The null
        /// check comes first so the second `Where` can read `IsSnapshottable` without dereferencing
        /// null.
        /// </summary>
        public static IEnumerable<KeyValuePair<TParameterId, DeviceParameter>> GetSnapshottableParameters<TParameterId>(this EnumeratedParametersCollection<TParameterId> enumeratedParametersCollection) where TParameterId : struct
        {
            PriroraAssert.Assert(enumeratedParametersCollection != null, "enumeratedParametersCollection must not be null");
            // A snapshottable parameter is one that is writeable and has no null values
            return enumeratedParametersCollection.Where(p => p.Value != null).Where(p => p.Value.IsSnapshottable && !p.Value.IsReadOnly);
        }
        #endregion

        #region IoGroup Extensions
        /// <summary>
        /// Only Input and Output are captured or restored; `None` is left out, which `AddCommand`
        /// also asserts.
        /// </summary>
        private static readonly NetworkTypes.RoutingAssignerArgs.IoStyle[] IoGroupsForSnapshots = new[] { NetworkTypes.RoutingAssignerArgs.IoStyle.Input, NetworkTypes.RoutingAssignerArgs.IoStyle.Output };

        /// <summary>
        /// For each sub-host, builds a map of IO style to channel number to settings, skipping IO
        /// groups with no captured channels. Each setting is then passed to `UpdateValue` on the
        /// matching nested snapshot in `channelsSettings`.
        /// </summary>
        public static void AddSnapshotsOfChannels<TSubHostId>(this Lookup<TSubHostId, ChannelsSnapshotLookup> channelsSettings, Dictionary<TSubHostId, DeviceIOCollection> deviceIoCollectionBySubHostId)
        {
            PriroraAssert.Assert(deviceIoCollectionBySubHostId != null, "deviceIoCollectionBySubHostId must not be null");
            foreach (var subHostId in deviceIoCollectionBySubHostId)
            {
                var subHostId1 = subHostId;
                // Example: inputs 1 and 2 return settings and no output returns any, giving
                // {Input: {1: settings, 2: settings}}; Output is dropped by the `Count > 0`
                // filter.
                var settingsByIoStyle = (
                    from ioStyle in IoGroupsForSnapshots
                    select new
                    {
                        ioStyle,
                        settings = AddCommand(subHostId1.Value, ioStyle)
                    }
                    into currIoGroup
                    where currIoGroup.settings.Count > 0
                    select currIoGroup)
                    .ToDictionary(_ => _.ioStyle, _ => _.settings);

                // A sub-host whose groups all came back empty makes no `Update` call on
                // `channelsSettings`.
                if (settingsByIoStyle.Count != 0)
                {
                    channelsSettings.Update(subHostId1.Key, channelsLookup =>
                    {
                        foreach (var ioGroup in settingsByIoStyle)
                        {
                            var ioGroup1 = ioGroup;
                            channelsLookup.Update(ioGroup1.Key, indexedLookup =>
                            {
                                foreach (var channel in ioGroup1.Value)
                                {
                                    var channel1 = channel;
                                    indexedLookup.Update(channel1.Key, snapshot =>
                                    {
                                        foreach (var setting in channel1.Value)
                                        {
                                            snapshot.UpdateValue(setting.Key, setting.Value);
                                        }
                                    });
                                }
                            });
                        }
                    });
                }
            }
        }

        // Obtains all snapshottable IO values belonging to the given IO group
        private static Dictionary<ushort, Dictionary<object, object>> AddCommand(
            DeviceIOCollection deviceIoCollection,
            NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle)
        {
            PriroraAssert.Assert(deviceIoCollection != null, "deviceIoCollection must not be null");
            PriroraAssert.Assert(ioStyle != NetworkTypes.RoutingAssignerArgs.IoStyle.None, "ioStyle must not be IoStyle.None");
            // Channels that do not implement `ISnapshottable` are skipped, as are channels whose
            // snapshot is null or empty. `ToDictionary` throws if two channels in one group share
            // a number.
            return deviceIoCollection
                .GetDeviceIO(ioStyle)
                .OfType<ISnapshottable>()
                .Select(
                    ch => new
                        {
                            ch.Number,
                            Snapshot = ch.TakeSnapshot()
                        })
                .Where(o =>
                    o.Snapshot != null
                    && o.Snapshot.Count != 0)
                .ToDictionary(
                    o => o.Number,
                    o => o.Snapshot);
        }
        #endregion

        #region IODevice collection extensions
        /// <summary>
        /// Returns null rather than an empty `Snapshot` when nothing is snapshottable. Each key is
        /// the boxed `TParameterId`, which is the key type `ApplySnapshot` requires.
        /// </summary>
        public static Snapshot TakeSnapshotOfParameters<TParameterId>(this EnumeratedParametersCollection<TParameterId> enumeratedParametersCollection) where TParameterId : struct
        {
            PriroraAssert.Assert(enumeratedParametersCollection != null, "enumeratedParametersCollection must not be null");
            // Materialized once, so the empty check and the copy loop use the same filtered set
            // without filtering twice.
            var parameters = enumeratedParametersCollection.GetSnapshottableParameters().ToArray();
            if (parameters.Length == 0)
            {
                return null;
            }

            var snapshot = new Snapshot();
            foreach (var p in parameters)
            {
                snapshot.UpdateValue(p.Key, p.Value.Value);
            }
            return snapshot;
        }

        /// <summary>
        /// Same selection as `TakeSnapshotOfParameters`, but returns a plain dictionary with keys
        /// boxed to object. An empty result becomes null.
        /// </summary>
        public static Dictionary<object, object> TakeSnapshotOfParameterStates<TParameterId>(this EnumeratedParametersCollection<TParameterId> enumeratedParametersCollection) where TParameterId : struct
        {
            PriroraAssert.Assert(enumeratedParametersCollection != null, "enumeratedParametersCollection must not be null");

            var psStates = enumeratedParametersCollection
                .GetSnapshottableParameters()
                .ToDictionary(
                    p => (object)p.Key,
                    p => p.Value.Value);
            return psStates.Count > 0
                        ? psStates
                        : null;
        }

        /// <summary>
        /// Applies a snapshot to the parameters whose ids appear in it. Parameters with no stored
        /// value are left untouched, and stored keys with no matching parameter are ignored.
        /// Returns false only on a key type mismatch; it returns true even when nothing matched.
        /// </summary>
        public static bool ApplySnapshot<TParameterId>(this IEnumerable<KeyValuePair<TParameterId, DeviceParameter>> parametersById, Snapshot snapshot) where TParameterId : struct
        {
            PriroraAssert.Assert(parametersById != null, "parametersById must not be null");
            PriroraAssert.Assert(snapshot != null, "snapshot must not be null");

            var enumType = typeof (TParameterId);

            // Every key must have exactly the runtime type `TParameterId`. Otherwise the unboxing
            // cast in the join below would throw, so the snapshot is rejected before any value is
            // set.
            if (snapshot.ValuesByKey.Any(_ => _.Key.GetType() != enumType))
            {
                PriroraAssert.Fail("One or more settings are invalid for the target collection of parameters");
                return false;
            }

            foreach (var p in
                from p in parametersById
                join s in snapshot.ValuesByKey on p.Key equals (TParameterId)s.Key
                select new
                    {
                        param = p.Value,
                        value = s.Value
                    }
                )
            {
                // Each match calls `RequestSetValue` once, in the order of `parametersById`.
                p.param.RequestSetValue(p.value);
            }
            return true;
        }
        #endregion

        #region Actor Extensions
        /// <summary>
        /// Restores channel settings for every value of the `TSubHostId` enum. Sub-hosts for which
        /// `getDeviceIoCollection` returns null are skipped. Each remaining collection's Input and
        /// Output channels that implement `ISnapshottable` get the snapshot stored under sub-host,
        /// IO style and channel number.
        /// </summary>
        public static void ApplySnapshotToChannels<TSubHostId>(Func<TSubHostId, DeviceIOCollection> getDeviceIoCollection, Lookup<TSubHostId, ChannelsSnapshotLookup> channelRangeSnapshot) where TSubHostId : struct
        {
            PriroraAssert.Assert(channelRangeSnapshot != null, "channelRangeSnapshot must not be null");
            PriroraAssert.Assert(getDeviceIoCollection != null, "getDeviceIoCollection must not be null");

            foreach (var subHostAndCollection in from subHost in EnumExtensions.GetEnumEntries<TSubHostId>()
                                                 select new
                                                     {
                                                         subHostId = subHost,
                                                         ioCollection = getDeviceIoCollection(subHost)
                                                     } into subHostAndCollection
                                                 where subHostAndCollection.ioCollection != null
                                                 select subHostAndCollection)
            {
                var subHostAndCollection1 = subHostAndCollection;
                channelRangeSnapshot.Access(subHostAndCollection1.subHostId, channelsLookup =>
                {
                    foreach (var ioGroup in
                        from ioStyle in IoGroupsForSnapshots
                        select new
                            {
                                ioStyle,
                                channels = subHostAndCollection1.ioCollection.GetDeviceIO(ioStyle).OfType<ISnapshottable>().ToArray()
                            } into ioGroup
                        where ioGroup.channels.Length != 0
                        select ioGroup)
                    {
                        var ioGroup1 = ioGroup;
                        channelsLookup.Access(ioGroup1.ioStyle, indexedLookup =>
                        {
                            foreach (var channel in ioGroup1.channels)
                            {
                                var channel1 = channel;
                                // Each channel is looked up by its own `Number`, the same key
                                // `AddCommand` used when capturing.
                                indexedLookup.Access(channel1.Number, s => channel1.ApplySnapshot(s));
                            }
                        });
                    }
                });
            }
        }
        #endregion
    }

    #endregion
}
