/*
 * Works out which stage box driver type fits a block of memory words. The shared MEF part gets the
 * driver factory through its importing constructor and exposes it as DeviceFactory.
 * TryDetectDevice passes the words to DetectInMemory, which asks Detector.DetectRackConfiguration
 * for a rack configuration and then looks that configuration up in a static table of router card
 * configurations. Every outcome is written to the shared trace source, so a failed detection can
 * be told apart in the log.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.LiveStageBox;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace LiveStageBox
{
    [Export(typeof (IDetectsDevices))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class DeviceDetector : IDetectsDevices
    {
        #region Constants and Fields

        
        private readonly DeviceDriverFactory factory;
        /// <summary>
        /// One trace source is shared by the instance method and the static DetectInMemory, so
        /// every detection message goes to the same source name.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LiveStageBox.DeviceDetector");

        
        /// <summary>
        /// Each supported driver type adds its static RouterCardConfiguration as a key, so a
        /// detected configuration maps to a driver only if it matches one of these four keys under
        /// the Configuration type's equality.
        /// </summary>
        private static readonly Dictionary<Configuration, Type> driverTypes = new Dictionary<Configuration, Type>
                                                                                   {
                                                                                       {D3232DeviceDriver.RouterCardConfiguration, typeof (D3232DeviceDriver)},
                                                                                       {Ml3232DeviceDriver.RouterCardConfiguration, typeof (Ml3232DeviceDriver)},
                                                                                       {MlI32DeviceDriver.RouterCardConfiguration, typeof (MlI32DeviceDriver)},
                                                                                       {MlO32DeviceDriver.RouterCardConfiguration, typeof (MlO32DeviceDriver)}
                                                                                   };

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// MEF calls this constructor even though it is private, and passes in the shared
        /// DeviceDriverFactory export.
        /// </summary>
        [ImportingConstructor]
        private DeviceDetector([Import] DeviceDriverFactory factory)
        {
            this.factory = factory;
        }

        #endregion

        #region Public Properties

        
        /// <summary>
        /// Hands the same factory instance to callers, so detection and driver creation use one
        /// shared part.
        /// </summary>
        public ICreatesDeviceDrivers DeviceFactory
        {
            
            get { return factory; }
        }

        #endregion

        #region Explicit Interface Methods

        bool IDetectsDevices.TryDetectDevice(uint[] words, uint address, ref Type deviceType)
        {
            Type type;

            if (!DetectInMemory(words, out type))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "Factory detected no stage box in memory.");
                
                return false;
            }

            
            trace.TraceEvent(TraceEventType.Information, 0, "Factory detected {0} in memory.", type);

            // The caller's ref value is overwritten only here, after a successful lookup, so on a
            // false return it keeps whatever the caller passed in.
            deviceType = type;

            return true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns false with deviceType null in two cases that the trace tells apart: no
        /// configuration at all is logged as Verbose, and a configuration that is not in the table
        /// is logged as Information.
        /// </summary>
        private static bool DetectInMemory(uint[] words, out Type deviceType)
        {
            deviceType = null;

            var configuration = Detector.DetectRackConfiguration(words, trace);

            if (configuration == null)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "DetectInMemory: no stage box configuration detected");
                
                return false;
            }

            if (!driverTypes.ContainsKey(configuration))
            {
                trace.TraceEvent(TraceEventType.Information, 0, "DetectInMemory: detected configuration \"{0}\" is not supported", configuration);
            return false;
            }

            // Reached only when the key is present, so the indexer cannot throw here.
            deviceType = driverTypes[configuration];
            
            trace.TraceEvent(TraceEventType.Information, 0, "DetectInMemory: detected \"{0}\"", deviceType);

            return true;
        }

        #endregion
    }
}
