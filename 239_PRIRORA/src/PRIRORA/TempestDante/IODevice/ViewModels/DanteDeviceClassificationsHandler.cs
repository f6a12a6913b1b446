using System;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.TempestDante.ViewModels;
using PRIRORA.IODevice.ClientControl;
using PRIRORA.NetworkTypes.IODevice;
using UIFramework.Assignment;


namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    /// <summary>
    /// Unit Core Information Handler Base Class
    /// </summary>
    public abstract class DanteDeviceClassificationsHandler : ClassificationsHandler
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("DanteDeviceClassificationsHandler");

        /// <summary>
        /// The trace.
        /// </summary>
        public static SeverityTraceSource Trace
        {
            get { return s_trace; }
        }


        /// <summary>
        /// Creates a device VM and sets all the properties it can without starting background processing
        /// </summary>
        /// <returns> Not null - Created DanteDeviceViewModel </returns>
        protected abstract DanteDeviceViewModel BuildDanteDeviceViewModel();

        /// <summary>
        /// Loads the device and it's background tasks
        /// </summary>
        /// <param name="device"> Device ViewModel created by <see cref="BuildDanteDeviceViewModel"/> and
        /// added to <see cref="DanteDevicesRegistryViewModel"/> </param>
        /// <returns> True - device load correct </returns>
        protected static Boolean LoadDevice(DanteDeviceViewModel device)
        {
            // Any failure during assignment or Load is logged and reported as false, so the
            // registry skips the device instead of throwing.
            try
            {
                // Components are assigned before device.Load so that background tasks start on a
                // fully assigned device; the loader and assigner are disposed before Load runs.
                using (Loader loader = new Loader(device, AssignerFunctionsHelper.FunctionsLocation))
                using (ComponentAssigner assigner = new ComponentAssigner(loader, true))
                    assigner.AssignComponents();
                device.Load();
                return true;
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Failed to load Dante device: {0}", e);
                return false;
            }
        }

        /// <summary>
        /// Accepts an IO device of the correct type from the Classifications Handler, the type should be similar
        /// to the IO device returned by <see cref="ClassificationsHandler.TryFindFilteredClassification"/>
        /// </summary>
        /// <param name="classification">  </param>
        /// <param name="deviceIndex"> The zero-based index of the device. </param>
        /// <returns> <c>true</c> if it succeeds, <c>false</c> if it fails. </returns>
        public sealed override Boolean HandleClassificationAtIndex(Classification classification, Int32 deviceIndex)
        {
            // A null from the builder reports failure and nothing is registered.
            DanteDeviceViewModel deviceViewModel = BuildDanteDeviceViewModel();
            if (deviceViewModel == null)
                return false;
            // The index must be set before Add, because the registry later removes devices by this
            // index.
            deviceViewModel.Index = deviceIndex;
            // LoadDevice runs inside the registry's UI update; if it returns false the device is
            // never added.
            DanteDevicesRegistryViewModel.Instance.Add(deviceViewModel, LoadDevice);
            // True only means the add was queued, not that the device loaded.
            return true;
        }

        /// <summary>
        /// Handles the clearing of a DSP device classification from the index specified in the argument.
        /// </summary>
        /// <param name="index"> Zero-based index of the. </param>
        public sealed override void ClearDeviceAtIndex(Int32 index)
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "ClearDeviceAtIndex: {0}", index);
            // Unloading runs after the device leaves the registry and after listeners hear it
            // became unavailable.
            DanteDevicesRegistryViewModel.Instance.RemoveIndexedDevice(
                index, device => device.UnloadAllAssignerChildren());
        }
    }
}
