/*
 * Process-wide forwarder for grouping ids. A single lazily created instance passes each request to
 * the one provider registered with it, and uses the default device provider until a provider is
 * registered.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Groups;
using PRIRORA.UtilsLib;
using JetBrains.Annotations;

namespace PRIRORA.TempestDante.IODevice
{
    public class GroupingIdsProvider : IProvidesGroupingIds
    {
        private IProvidesGroupingIds registeredProvider;
        private GroupingIdsProvider() { }
        private static readonly Lazy<GroupingIdsProvider> instance = new Lazy<GroupingIdsProvider>(() => new GroupingIdsProvider());
        public static GroupingIdsProvider Instance => instance.Value;
        public void RegisterProvider([NotNull] IProvidesGroupingIds provider)
        {
            // A second registration trips this assertion before the stored provider is replaced.
            PriroraAssert.Assert(registeredProvider == null, "Provider already set.");
            registeredProvider = provider;
        }
        public GroupingID GetGroupingId(DeviceOrigin deviceOrigin)
        {
            if (registeredProvider == null) { return DefaultDeviceGroupingIdsProvider.Instance.GetGroupingId(deviceOrigin); }

            return registeredProvider.GetGroupingId(deviceOrigin);
        }
    }
}
