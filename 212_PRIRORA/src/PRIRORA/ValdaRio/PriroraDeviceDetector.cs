using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ValdaRio
{
    /// <summary>
    /// Contains static functionality for detection of PRIRORA devices.
    /// This class manages the detection of devices but actually relies
    /// on objects that implement the IDetectsDevices interface to perform
    /// the actual device detection. These are normally devices that implement
    /// some sort of device library.
    /// This class depends on detectors being registered with it using
    /// the <see cref="RegisterDeviceDetector"/> before calling the <see cref="StartDetection"/> method.
    /// </summary>
    public static class PriroraDeviceDetector
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("PriroraDeviceDetector", SourceLevels.Information);
        private static int DetectionAttempted = 0;

        private static readonly AutoResetEvent DetectionRequestedEvent = new AutoResetEvent(false);

        /// <summary>
        /// Synchronization object to wrap calls to the _detectors collection.
        /// </summary>
        private static readonly object DetectorsSyncObj = new object();

        /// <summary>
        /// Collection of device detector objects that implement IDetectsDevices
        /// </summary>
        private static readonly List<IDetectsDevices> Detectors = new List<IDetectsDevices>();

        /// <summary>
        /// Synchronization object for the device callbacks.
        /// </summary>
        private static readonly object DeviceCallbacksSyncObj = new object();

        /// <summary>
        /// Collection of callbacks to call. These will be called when a device
        /// is found that does not have registered device-specific callbacks in <see cref="DeviceAddCallbacks"/>
        /// </summary>
        private static readonly List<HandleDeviceInfoCallback> DeviceDefaultCallbacks = new List<HandleDeviceInfoCallback>();

        /// <summary>
        /// Collection of device-specific callbacks to call. The key value is the device description.
        /// </summary>
        private static readonly Dictionary<string, List<HandleDeviceInfoCallback>> DeviceAddCallbacks = new Dictionary<string, List<HandleDeviceInfoCallback>>();

        /// <summary>
        /// Delegate method to call when devices are added.
        /// </summary>
        /// <param name="info"></param>
        public delegate void HandleDeviceInfoCallback(PriroraDeviceCommunication info);

        /// <summary>
        /// Collection of detected devices, via detial of their type (driver) from previous detection operations.
        /// The key-value is the description of the detection type. eg 'HID Device discoverer'.
        /// </summary>
        private static readonly Dictionary<string, HashSet<PriroraDeviceCommunication>> DetectedDevices = new Dictionary<string, HashSet<PriroraDeviceCommunication>>();

        /// <summary>
        /// Thread upon which continuous device detection occurs.
        /// </summary>
        private static Thread DevDetectionThread;

        /// <summary>
        /// Number of attempts that should be made per device period.
        /// </summary>
        private const int DEFAULT_NUM_DETECTION_ATTEMPTS = 5;
        private static int NumDetectionAttempts = DEFAULT_NUM_DETECTION_ATTEMPTS;

        /// <summary>
        /// Number of milliseconds to wait between device detections on continuous detection.
        /// </summary>
        private const int DEFAULT_DETECTION_INTERVAL_MS = 5000;
        private static int DetectionIntervalMS = DEFAULT_DETECTION_INTERVAL_MS;

        //Command line interface.
        static PriroraDeviceDetector()
        {
            CmdLevel cmdLevel = Interp.Instance.FindOrAddLevel("DeviceDetector", "Device detector diagnostics");
            cmdLevel.AddCmd(new Cmd("ShowDetected", "Show all detected devices", ListDevices));
            cmdLevel.AddCmd(new Cmd("SetDetectionInterval", "Sets the interval in milliseconds between performing detections", SetDetectionIntervalOp,
                                    new MandatoryArgument("DetectionInterval", "Number of milliseconds to wait between detections.")));
            cmdLevel.AddCmd(new Cmd("SetNumDetectionAttempts", "Sets the number of detections to attempt when signalled that a detection is required", SetNumDetectionAttemptsOp,
                                    new MandatoryArgument("NumDetectionAttempts", "Number of device detection attempts to do when a detection is requested.")));
            cmdLevel.AddCmd(new Cmd("ShowDetectorDiagnostics", "Writes diagnostics related to the device detection", WriteDetectionDiagnostics));
        }

        private static void ListDevices()
        {
            Console.WriteLine("Detected Devices:");
            // DetectedDevices is read here under DetectorsSyncObj, since the detection thread may
            // be modifying it.
            lock (DetectorsSyncObj)
            {
                foreach (var kvp in DetectedDevices)
                {
                    Console.WriteLine("    " + kvp.Key + " Detected Devices:");
                    foreach (PriroraDeviceCommunication priroraDeviceCommunication in kvp.Value)
                    {
                        priroraDeviceCommunication.Show("        ");
                    }
                }
            }
        }
        
        private static void WriteDetectionDiagnostics()
        {
            Console.WriteLine("Device detector diagnostics:");
            // The shared counters are printed once per detector, not once overall.
            foreach (IDetectsDevices deviceDetector in Detectors)
            {
                Console.WriteLine(deviceDetector.DetectionType + " detector diagnostics:");
                Console.WriteLine("Search count: {0}", DetectionAttempted);
                Console.WriteLine("Search attempts per detection: {0}", NumDetectionAttempts);
                Console.WriteLine("Search interval: {0}ms", DetectionIntervalMS);
                deviceDetector.WriteDiagnosticsDataToCommandLine();
            }
        }

        /// <summary>
        /// Sets the detection interval
        /// </summary>
        /// <param name="detetectionIntervalMs"></param>
        public static void SetDetectionInterval(int detetectionIntervalMs)
        {
            Log.TraceEvent(TraceEventType.Information, "SetDetectionInterval: Updating device detection interval. Was {0}ms, now {1}ms.", DetectionIntervalMS, detetectionIntervalMs);
            DetectionIntervalMS = detetectionIntervalMs;
        }

        /// <summary>
        /// Sets the number of detection attempts to undertake per detection period
        /// </summary>
        /// <param name="numDetectionAttempts"></param>
        public static void SetNumberOfDetectionAttempts(int numDetectionAttempts)
        {
            Log.TraceEvent(TraceEventType.Information, "SetNumberOfDetectionAttempts: Updating number of device detection attempts. was {0}, now {1}.", NumDetectionAttempts, numDetectionAttempts);
            NumDetectionAttempts = numDetectionAttempts;
        }

        private static void SetDetectionIntervalOp(UserArgumentValues commandArgs)
        {
            int detectionInterval;
            if (!commandArgs.GetInt32ValueForArgument("DetectionInterval", out detectionInterval))
            {
                Log.TraceEvent(TraceEventType.Warning, "SetDetectionInterval: You must supply an integer value for the delay in milliseconds.");
                return;
            }
            // Negative values fall back to 5000ms, since Thread.Sleep treats -1 as an infinite
            // wait.
            if (detectionInterval < 0)
            {
                detectionInterval = DEFAULT_DETECTION_INTERVAL_MS;
                Log.TraceEvent(TraceEventType.Warning, "SetDetectionInterval: Received invalid value for milliseconds. Defaulting to {0}ms.", detectionInterval);
            }
            SetDetectionInterval(detectionInterval);
        }

        private static void SetNumDetectionAttemptsOp(UserArgumentValues commandArgs)
        {
            int numberOfAttempts;
            if (!commandArgs.GetInt32ValueForArgument("NumDetectionAttempts", out numberOfAttempts))
            {
                Log.TraceEvent(TraceEventType.Warning, "SetDetectionInterval: You must supply a positive integer value for the number of detection attempts.");
                return;
            }
            // Zero or negative counts fall back to 5, because a count below 1 would make each
            // request do no detection passes.
            if (numberOfAttempts < 1)
            {
                numberOfAttempts = DEFAULT_NUM_DETECTION_ATTEMPTS;
                Log.TraceEvent(TraceEventType.Warning, "SetDetectionInterval: Received invalid value for number of detection attempts. Defaulting to {0}.", numberOfAttempts);
            }
            SetNumberOfDetectionAttempts(numberOfAttempts);
        }

        /// <summary>
        /// Registers a detector that implements IDetectsDevices with the device detector
        /// </summary>
        /// <param name="deviceDetector"></param>
        public static void RegisterDeviceDetector(IDetectsDevices deviceDetector)
        {
            // A detector whose library is absent is never added, so it never appears in Detectors
            // or DetectedDevices.
            if (!(deviceDetector.LibraryIsPresent()))
            {
                Log.TraceEvent(TraceEventType.Warning, deviceDetector.DetectionType + " No library detected. Prirora devices will not be discovered.");
                return;
            }
            if (deviceDetector.GetLibraryVersion(out string version))
            {
                Log.TraceEvent(TraceEventType.Information, deviceDetector.DetectionType + " Using library version " + version);
            }
            else
            {
                Log.TraceEvent(TraceEventType.Information, deviceDetector.DetectionType + " Unable to determine library version");
            }
            // This runs outside DetectorsSyncObj, while the detection thread may be reading
            // DetectedDevices under that lock. Registering twice with the same DetectionType
            // replaces the set, losing track of already-open devices, and adds the detector a
            // second time.
            DetectedDevices[deviceDetector.DetectionType] = new HashSet<PriroraDeviceCommunication>();
            lock (DetectorsSyncObj)
            {
                Detectors.Add(deviceDetector);
            }
        }

        /// <summary>
        /// Starts device detection. This method needs to be called after all of the device
        /// detection providers have been registered.
        /// <see cref="RegisterDeviceDetector"/>.
        /// </summary>
        public static void StartDetection()
        {
            //We should only have one thread.
            if (DevDetectionThread != null)
            {
                Log.TraceEvent(TraceEventType.Warning, "Detection thread is already running.");
                return;
            }

            lock (DetectorsSyncObj)
            {
                if (Detectors.Count == 0)
                {
                    Log.TraceEvent(TraceEventType.Warning, "No device detectors registered.");
                }
            }
            
            //Detection thread.
            DevDetectionThread = new Thread(DeviceDetectionThread)
            {
                IsBackground = true,
                Name = "PriroraDeviceDetector"
            };
            //Register thread with thread manager so it gets cleaned up appropriately when exiting.
            ThreadManager.Add(DevDetectionThread);
            //Start the thread.
            DevDetectionThread.Start();

            // The event is auto-reset, so several prompts made before the thread waits collapse
            // into one detection cycle. Prompts made during a cycle are likewise remembered as a
            // single pending request.
            PromptRedetection("Detection thread starting");
        }

        /// <summary>
        /// Returns true if device detectors have been registered and they all have libraries present.
        /// </summary>
        /// <returns></returns>
        public static bool DeviceDetectorsRegisteredAndHasLibrary()
        {
            lock (DetectorsSyncObj)
            {
                if (Detectors.Count == 0)
                {
                    Log.TraceEvent(TraceEventType.Warning, "No device detectors registered.");
                    return false;
                }

                foreach (IDetectsDevices deviceDetector in Detectors)
                {
                    if (!deviceDetector.LibraryIsPresent())
                    {
                        Log.TraceEvent(TraceEventType.Warning, deviceDetector.DetectionType + " Detector library wasn't present.");
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Requests a device re/detection
        /// </summary>
        /// <param name="reason"></param>
        public static void PromptRedetection(string reason)
        {
            Log.TraceEvent(TraceEventType.Information, reason + " prompted Prirora device detector to do a redetection");
            DetectionRequestedEvent.Set();
        }
        
        public static void RegisterForAllDeviceInfo(HandleDeviceInfoCallback deviceInfoCallback)
        {
            lock (DeviceCallbacksSyncObj)
            {
                DeviceDefaultCallbacks.Add(deviceInfoCallback);
            }
        }

        /// <summary>
        /// Registers a handler for device info for a device with a specific device description.
        /// </summary>
        /// <param name="deviceDescription"></param>
        /// <param name="deviceInfoCallback"></param>
        public static void RegisterForDeviceInfo(string deviceDescription, HandleDeviceInfoCallback deviceInfoCallback)
        {
            PriroraAssert.Assert(!String.IsNullOrEmpty(deviceDescription), "Unable to register for device info without Device Description");
            lock (DeviceCallbacksSyncObj)
            {
                if (!DeviceAddCallbacks.TryGetValue(deviceDescription, out List<HandleDeviceInfoCallback> callbacks))
                {
                    callbacks = new List<HandleDeviceInfoCallback>();
                    DeviceAddCallbacks.Add(deviceDescription, callbacks);
                }
                callbacks.Add(deviceInfoCallback);
            }
        }

        private static void ProcessDeviceCallbacks(PriroraDeviceCommunication deviceInfo, List<HandleDeviceInfoCallback> deviceCallbacks)
        {
            // The anonymous wrappers give each task its own captured copy of the device and
            // callback variables.
            var wrapper = new { DeviceInfo = deviceInfo };

            var callbackTasks = new List<Task>();
            foreach (var deviceCallback in deviceCallbacks)
            {
                var wrapperWithCallback = new { wrapper.DeviceInfo, Callback = deviceCallback };
                // Every callback runs concurrently on the thread pool, and this method blocks
                // until all finish. One slow handler therefore delays the whole detection pass.
                callbackTasks.Add(Task.Run(() =>
                {
                    try
                    {
                        ThreadManager.AddAndSetDebugName("PriroraDeviceDetector.ProcessDeviceCallback");
                        wrapperWithCallback.Callback(wrapperWithCallback.DeviceInfo);
                    }
                    catch (Exception e)
                    {
                        Log.TraceEvent(TraceEventType.Error, "ProcessDeviceCallbacks: Got exception: {0}", e);
                        // Rethrowing faults the task. WaitAll then surfaces it as an
                        // AggregateException, which is logged below instead of propagating.
                        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                            throw;
                    }
                    finally
                    {
                        ThreadManager.ClearDebugName();
                    }
                }));

            }

            try
            {
                Task.WaitAll(callbackTasks.ToArray());
            }
            catch (AggregateException e)
            {
                foreach (var innerException in e.InnerExceptions)
                {
                    Log.TraceEvent(TraceEventType.Error, "Exception processing deviceCallback for {0}. Exception: {1}", wrapper.DeviceInfo.Identifier, innerException);
                }
            }
        }

        /// <summary>
        /// Thread method for Prirora device auto detection.
        /// </summary>
        private static void DeviceDetectionThread()
        {
            // Register this thread with the thread manager.
            ThreadManager.Add((string)null);
            Log.TraceEvent(TraceEventType.Information, "Prirora devices detection thread started.");
            // Index order matters: WaitAny returns the lowest signalled index, so shutdown (0)
            // wins over a pending detection request (1) when both are set.
            var waitHandles = new WaitHandle[] { LifetimeManagement.ApplicationHasBegunShuttingDownEvent, DetectionRequestedEvent };
            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                var signalledIndex = WaitHandle.WaitAny(waitHandles);
                if (signalledIndex == 0)
                {
                    Log.TraceEvent(TraceEventType.Information, "DeviceDetectionThread: notified that the application is shutting down.");
                    break;
                }
                if (signalledIndex == 1)
                {
                    // One request runs NumDetectionAttempts passes with a sleep after each,
                    // including the last. With the defaults that is 5 passes and about 25 seconds
                    // before the next request is seen.
                    for (int detectionAttempt = 0; detectionAttempt < NumDetectionAttempts; detectionAttempt++)
                    {
                        DetectionAttempted = DetectionAttempted + 1;
                        Log.TraceEvent(TraceEventType.Verbose, "DeviceDetectionThread: Performing device search {0}/{1}. Total searches {2}.", detectionAttempt+1, NumDetectionAttempts, DetectionAttempted);
                        lock (DetectorsSyncObj)
                        {
                            try
                            {
                                foreach (IDetectsDevices deviceDetector in Detectors)
                                {
                                    if (!deviceDetector.DetectDevices(out List<PriroraDeviceCommunication> ourDevices))
                                    {
                                        Log.TraceEvent(TraceEventType.Error, "DeviceDetectionThread: Failed to detect devices");
                                        continue;
                                    }

                                    //Remove device from our current detected devices collection
                                    if (!DetectedDevices.TryGetValue(deviceDetector.DetectionType,
                                            out HashSet<PriroraDeviceCommunication> currentDevices))
                                    {
                                        PriroraAssert.Fail("No entry found for " + deviceDetector.DetectionType);
                                    }
                                    // ToArray takes a snapshot before the loop, because removing
                                    // from the HashSet while enumerating the live Where query
                                    // would throw. Equality here relies on
                                    // PriroraDeviceCommunication's Equals and GetHashCode, so a
                                    // rediscovered device must compare equal to the stored
                                    // instance, or it will be closed and re-added on every pass.
                                    foreach (PriroraDeviceCommunication deviceInfo in
                                        currentDevices.Where(nextDevice => !ourDevices.Contains(nextDevice)).ToArray())
                                    {
                                        Log.TraceEvent(TraceEventType.Information, "DeviceDetectionThread device removed: " + deviceInfo.Identifier + " - " + deviceInfo.Description);
                                        if (deviceInfo.IsOpen)
                                        {
                                            deviceInfo.CloseDevice();
                                        }
                                        currentDevices.Remove(deviceInfo);
                                    }
                                    //Add device to our current detected devices collection.
                                    foreach (PriroraDeviceCommunication deviceInfo in
                                        ourDevices.Where(nextDevice => !currentDevices.Contains(nextDevice)).ToArray())
                                    {
                                        Log.TraceEvent(TraceEventType.Information, "DeviceDetectionThread device connected: " + deviceInfo.Identifier + " - " + deviceInfo.Description);
                                        currentDevices.Add(deviceInfo);
                                    }
                                    //Trigger call backs for detected devices.
                                    foreach (PriroraDeviceCommunication deviceInfo in ourDevices)
                                    {
                                        if (deviceInfo == null)
                                        {
                                            Log.TraceEvent(TraceEventType.Warning, "DeviceDetectionThread: deviceInfo node was null.");
                                            continue;
                                        }
                                        Log.TraceEvent(TraceEventType.Verbose, "DeviceDetectionThread: Detected device {0} - {1}", deviceInfo.Identifier, deviceInfo.Description);
                                        //Process our detected device callbacks.
                                        lock (DeviceCallbacksSyncObj)
                                        {
                                            // Default callbacks always run, and device-specific
                                            // ones run in addition, after the defaults complete.
                                            ProcessDeviceCallbacks(deviceInfo, DeviceDefaultCallbacks);

                                            // A null Description makes TryGetValue throw
                                            // ArgumentNullException. The outer catch logs it, and
                                            // the remaining devices of this detector are skipped
                                            // for the pass.
                                            if (DeviceAddCallbacks.TryGetValue(deviceInfo.Description, out List<HandleDeviceInfoCallback> deviceCallbacks))
                                            {
                                                ProcessDeviceCallbacks(deviceInfo, deviceCallbacks);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Log.TraceEvent(TraceEventType.Error, "DeviceDetectionThread: Exception: {0}", e);
                                //Don't break because we need to listen for lifetimeNotification.
                                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                                    throw;
                            }
                        }
                        // The sleep sits outside the lock, so registration can proceed between
                        // passes. Shutdown is not noticed during the sleep; it is only seen at the
                        // next WaitAny. The command handler rejects negative values, since
                        // Thread.Sleep(-1) would block forever.
                        Thread.Sleep(DetectionIntervalMS);
                    }
                }
                else
                {
                    PriroraAssert.Fail("DeviceDetectionThread: Invalid wait handle index");
                }
            }
            Log.TraceEvent(TraceEventType.Information, "Prirora devices detection thread finished.");
        }

        public static PriroraDeviceCommunication DetectSpecificDevice(string devIdentifier)
        {
            try
            {
                // Detectors is enumerated without DetectorsSyncObj. This call may also run the
                // same detectors at the same time as the background thread.
                foreach (IDetectsDevices deviceDetector in Detectors)
                {
                    //Get a list of devices
                    if (!deviceDetector.DetectDevices(out List<PriroraDeviceCommunication> ourDevices))
                    {
                        Log.TraceEvent(TraceEventType.Error, "DetectSpecificDevice: Failed to detect devices");
                        continue;
                    }

                    //Count the devices that match the requested serial number.
                    int devCount = ourDevices.Where(nextDevice => nextDevice.Identifier == devIdentifier).Count();
                    // When more than one device matches, this detector's matches are skipped
                    // entirely rather than returning an arbitrary one. The search then moves to
                    // the next detector.
                    if (devCount > 1)
                    {
                        Log.TraceEvent(TraceEventType.Error, "DetectSpecificDevice: multiple devices matched serial '" + devIdentifier + "'");
                        continue;
                    }

                    foreach (PriroraDeviceCommunication deviceInfo in ourDevices)
                    {
                        if (deviceInfo == null)
                        {
                            Log.TraceEvent(TraceEventType.Warning, "DetectSpecificDevice: deviceInfo node was null.");
                            continue;
                        }

                        if (deviceInfo.Identifier == devIdentifier)
                        {
                            return deviceInfo;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceEvent(TraceEventType.Error, "DetectSpecificDevice: Exception: {0}", e);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }

            return null;
        }
    }
}
