using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.ClientControl
{
    /// <summary>
    /// Follows the devices the server reports for one regularity. The server publishes the indices
    /// in use on a function named after the regularity, and the classification of the device at
    /// each index on a "DeviceClassification" function at that index; the monitor hands each
    /// classification to the handler registered for it in <see cref="ClassificationHandlerContainer"/>,
    /// and clears the device again when the index goes or its classification changes.
    /// </summary>
    public class IndexedDeviceClassificationsMonitor
    {
        private const string ClassificationFunctionName = "DeviceClassification";

        /// <summary>
        /// The regularity under which the server files the function listing the indices in use.
        /// </summary>
        private const AssignerRegularity AllocatedIndicesRegularity = AssignerRegularity.PerRemoteIODevice;

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("IndexedDeviceClassificationsMonitor");

        private readonly AssignerRegularity regularity;
        private readonly AssignerFunctionLocation functionsLocation;
        private readonly object syncObject = new object();
        private readonly Dictionary<int, EventAssignerControl> classificationControls = new Dictionary<int, EventAssignerControl>();

        /// <summary>
        /// The classification each index was handed over with, and the handler that took it.
        /// </summary>
        private readonly Dictionary<int, PartitionFactoryDriveConverter<Classification, ClassificationsHandler>> handledClassifications =
            new Dictionary<int, PartitionFactoryDriveConverter<Classification, ClassificationsHandler>>();

        private readonly EventAssignerControl allocatedIndicesControl;

        public IndexedDeviceClassificationsMonitor(AssignerRegularity regularity, AssignerFunctionLocation functionsLocation)
        {
            this.regularity = regularity;
            this.functionsLocation = functionsLocation;

            allocatedIndicesControl = new EventAssignerControl(regularity.ToString(), AllocatedIndicesRegularity, 0, 0);
            allocatedIndicesControl.DisplayChanged += OnAllocatedIndicesChanged;
            allocatedIndicesControl.AssignToCorrespondingFunction(functionsLocation);
        }

        /// <summary>
        /// Forgets which classification each index was handed over with, so the next report for an
        /// index is handed to its handler again even when it is unchanged.
        /// </summary>
        public void PurgeCache()
        {
            lock (syncObject)
            {
                handledClassifications.Clear();
            }
        }

        private void OnAllocatedIndicesChanged(object sender, ValueEventArgs e)
        {
            if (!(e is IntListValueEventArgs indices))
            {
                return;
            }

            lock (syncObject)
            {
                var allocated = new HashSet<int>(indices.IntListValue);

                foreach (var index in classificationControls.Keys.Where(index => !allocated.Contains(index)).ToList())
                {
                    classificationControls[index].PrepareForDestroy();
                    classificationControls.Remove(index);
                    ClearDevice(index);
                }

                foreach (var index in allocated.Where(index => !classificationControls.ContainsKey(index)))
                {
                    var deviceIndex = index;
                    var control = new EventAssignerControl(ClassificationFunctionName, regularity, deviceIndex, 0);
                    control.DisplayChanged += (s, args) => OnClassificationsChanged(deviceIndex, args);
                    classificationControls.Add(deviceIndex, control);
                    control.AssignToCorrespondingFunction(functionsLocation);
                }
            }
        }

        private void OnClassificationsChanged(int index, ValueEventArgs e)
        {
            if (!(e is ClassificationsValueEventArgs classifications))
            {
                return;
            }

            lock (syncObject)
            {
                var classification = classifications.Classifications.FirstOrDefault();

                if (handledClassifications.TryGetValue(index, out var handled))
                {
                    if (handled.classification == classification)
                    {
                        return;
                    }

                    ClearDevice(index);
                }

                if (classification == null)
                {
                    return;
                }

                if (!ClassificationHandlerContainer.Instance.TryGetHandler(classification, out var handler))
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0, "No handler for classification {0} at {1} {2}", classification, regularity, index);
                    return;
                }

                if (handler.HandleClassificationAtIndex(classification, index))
                {
                    handledClassifications[index] = new PartitionFactoryDriveConverter<Classification, ClassificationsHandler>(classification, handler);
                }
            }
        }

        private void ClearDevice(int index)
        {
            if (handledClassifications.TryGetValue(index, out var handled))
            {
                handledClassifications.Remove(index);
                handled.handler.ClearDeviceAtIndex(index);
            }
        }
    }
}
