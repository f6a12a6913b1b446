/*
 * Builds an event-trigger switch assigner function labelled "Refresh Dante" whose callback starts
 * a service-discovery browse, and declares an attribute whose string argument is discarded.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.GenericControl;

namespace PRIRORA.TempestDante.GenericControl
{
    public static class DriverComposer
    {
        public static void ComposeDriver()
        {
            OrderResource();
        }

        // Odering command to be called in the driver
        private static void OrderResource()
        {
            // The new object is not kept here; AddCommand is passed as its callback.
            new EventTriggerSwitchAssignerFunction("RefreshDanteDevices", AssignerRegularity.PerRackObject, 0, 0, new[] { "Rfsh", "Refresh Dante" }, AddCommand, null, null, LedStatus.On);
        }

        private static void AddCommand()
        {
            ServiceDiscoveryManager.Instance.BrowseInvoke();
        }
    }

}

namespace TempestDante.GenericControl
{
    class AssemblyInfoAttribute : Attribute
    {
        /// <summary>
        /// The argument is ignored, so nothing can be read back from the attribute.
        /// </summary>
        public AssemblyInfoAttribute(string str) { }
    }
}
