/*
 * Takes and applies parameter snapshots for snapshottable devices. Before applying, the parameters
 * are reordered so that dependencies are recalled before the parameters that rely on them.
 * Ownership-state parameters are moved ahead of all others.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.WelveZo;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;

using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Snapshotting
{
    public static class TempestDanteIoDeviceSnapshottingExtensions
    {
        /// <summary>
        /// Returns null when the device exposes no snapshot parameters.
        /// </summary>
        public static Dictionary<object, object> TakeSnapshot<TParameterId>(this ISnapshottable<TParameterId> snapshottable) where TParameterId : struct
        {
            PriroraAssert.Assert(snapshottable != null);

            var localParameters = snapshottable.SnapshotParameters;
            if (localParameters == null)
            {
                return null;
            }

            return localParameters.TakeSnapshotOfParameterStates();
        }

        /// <summary>
        /// Returns false without applying anything when the device has no snapshot parameters.
        /// </summary>
        public static bool ApplySnapshot<TParameterId>(this ISnapshottable<TParameterId> snapshottable, Snapshot snapshot) where TParameterId : struct
        {
            PriroraAssert.Assert(snapshottable != null);

            if (snapshottable.SnapshotParameters == null)
            {
                return false;
            }

            IEnumerable<KeyValuePair<TParameterId, DeviceParameter>> parameters = OrderForSnapshotRecall(snapshottable.SnapshotParameters);
            return parameters.ApplySnapshot(snapshot);
        }

        /// <summary>
        /// Sorts keys by their position in ParameterIdHelpers.DependencyOrdered, then groups them
        /// by whether the value is a LocalOwnershipStateDeviceParameter. Ordering the groups
        /// descending puts the true group first. Example: B at index 0, A at 3, ownership parameter
        /// D at 5 and C with no attribute sort to B, A, D, C and come out as D, B, A, C.
        /// </summary>
        public static IEnumerable<KeyValuePair<TKey, DeviceParameter>> OrderForSnapshotRecall<TKey>(this EnumeratedParametersCollection<TKey> parametersByKey) where TKey : struct
        {
            PriroraAssert.Assert(parametersByKey != null);
            var attributesByKey = AttributeHelpers.GetFromEnumEntries<TKey, ParameterIdAttribute>();
            var dependencyOrder = ParameterIdHelpers.DependencyOrdered.ToList();

            return (from key in parametersByKey.Keys
                    orderby GetRecallIndex(attributesByKey, dependencyOrder, key)
                    select key).ToDictionary(key => key, key => parametersByKey[key])
                .GroupBy(kvp => kvp.Value is LocalOwnershipStateDeviceParameter) 
                .OrderByDescending(group => group.Key)
                .SelectMany(group => group);

        }

        /// <summary>
        /// A key with no ParameterIdAttribute, or whose ParameterId is not in the dependency list,
        /// gets Int32.MaxValue and sorts after every listed key.
        /// </summary>
        private static int GetRecallIndex<TKey>(Dictionary<TKey, ParameterIdAttribute> attributesByKey, List<ParameterId> dependencyOrder, TKey key) where TKey : struct
        {
            ParameterIdAttribute attribute;
            if (attributesByKey.TryGetValue(key, out attribute) && (attribute != null))
            {
                int index = dependencyOrder.IndexOf(attribute.ParameterId);
                if (index >= 0)
                {
                    return index;
                }
                return Int32.MaxValue;
            }
            return Int32.MaxValue;
        }
    }
}
