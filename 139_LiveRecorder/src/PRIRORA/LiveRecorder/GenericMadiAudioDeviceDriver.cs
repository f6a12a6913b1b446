/*
 * Implements a bulk IO device driver for a generic MADI device that builds its audio inputs and
 * outputs when it attaches to a network host, and hosts a recorder over those channels.
 * BuildAndRegisterIO creates one audio sub-host, sizes equal input and output counts from the
 * host's MadiConnector service, attaches the collection and hands it to the RecorderManager.
 * Renames go to the recorder, a cleared environment disables it, and disposal releases it before
 * base cleanup. The nested factory maps this class's classification attribute to the driver type
 * and builds instances with a host-derived recorder id.
 */
namespace PRIRORA.LiveRecorder
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics;
   using System.Linq;
   using NetworkTypes;
   using NetworkTypes.IODevice;
   using PRIRORA.IODevice;
   using SolraLor;
   using SolraLor.Domains;
   using BulkIO;
   using Madi;
   using RehearseMode;
   using UtilsLib;

   using Severity;
   #region DeviceClassificationAttribute

   // The nested factory reads this attribute's Classification to key its supported-classification
   // map.
   [DeviceClassificationAttribute("Generic MADI", daisyChainable: false)]

   #endregion
   public sealed class GenericMadiAudioDeviceDriver : BulkIODeviceDriver, IHostsRecorder
   {
      private readonly global::LiveRecorder.RecorderManager recorder;
      private readonly RecorderHostId recorderHostId;

      private GenericMadiAudioDeviceDriver(
         IHostsDevices host, RecorderHostId recorderHostId)
         : base(host)
      {
         recorder = new global::LiveRecorder.RecorderManager(recorderHostId);
         this.recorderHostId = recorderHostId;

         // Runs after both fields are set, so anything it reaches sees the recorder manager and
         // host id assigned.
         this.FinishInit();
      }

      private static readonly SeverityTraceSource _trace =
         new SeverityTraceSource("Madi.GenericMadiAudioDeviceDriver");

      private static readonly SeverityTraceSource _infoTrace =
         new SeverityTraceSource(
            "Madi.GenericMadiAudioDeviceDriver(info)",
            SourceLevels.Information);

      public RecorderHostId RecorderHostId
      {
         get
         {
            return recorderHostId;
         }
      }

      public override SeverityTraceSource Trace
      {
         get
         {
            return _trace;
         }
      }

      public override SeverityTraceSource InfoTrace
      {
         get
         {
            return _infoTrace;
         }
      }

      public override DeviceSettings Settings
      {
         get
         {
            // Passes a new settings object through FillDeviceSettings on each read, so every
            // caller gets a separate instance.
            return this.FillDeviceSettings(new GenericMadiDeviceSettings());
         }
      }

      public override SolraLor.Connections.CommunicationsProtocol CommunicationsProtocol
      {
         get
         {
            return MadiCommunicationsProtocol.Instance;
         }
      }

      #region GenericIO

      /// <summary>
      /// Null until BuildAndRegisterIO runs, so BulkDeviceIO returns null before the device
      /// attaches.
      /// </summary>
      private DeviceIOCollection deviceIO;

      protected override string BulkIOName
      {
         get
         {
            return "Audio";
         }
      }

      protected override DeviceIOCollection BulkDeviceIO
      {
         get
         {
            return deviceIO;
         }
      }

      #endregion

      public Recorder Recorder
      {
         get
         {
            // Null until IO is built, and again after the recorder is disabled or the manager is
            // disposed.
            return recorder.Recorder;
         }
      }

      #region Attaching and Detaching
      protected override void BuildAndRegisterIO(Host netHost)
      {
         base.BuildAndRegisterIO(netHost);

         // Index 1 names the single audio sub-host; the same instance is later given to the
         // recorder IO.
         this.BulkIOSubHost =
            new SubHost(netHost, 1, BulkIOName);

         // Example: a connector reporting 64 connected channels yields 64 inputs and 64 outputs
         // below.
         ushort ioCount =
            this.Host.Services.Get<MadiConnector>().ConnectedIOCount;

         deviceIO = new DeviceIOCollection(
            this.BulkIOSubHost,
            ioCount,
            ioCount,
            Signals.Audio,
            1,
            null,
            null);

         this.AttachIO(deviceIO, true);

         // The manager ignores this while a recorder exists; after Disable, a rebuild creates a
         // fresh recorder over the new collection.
         recorder.SetIO(
            new DeviceRecorderIO(BulkIOSubHost, deviceIO));
         // Pushes the current driver name so the recorder matches it even if no rename has
         // happened yet.
         recorder.SetName(Name);
      }

      protected override void HandleEnvironmentChanged()
      {
         base.HandleEnvironmentChanged();

         // When the environment is cleared, only the recorder is disposed; the IO collection stays
         // in place.
         if(this.Environment == null)
         {
            recorder.Disable();
         }
      }

      protected override bool TryApplyNameToRemoteDevice(string newName)
      {
         // The name is only applied to the recorder through its manager, and the method always
         // reports success.
         recorder.SetName(newName);

         return true;
      }

      #endregion

      protected override void Dispose(bool disposing)
      {
         try
         {
            if(disposing)
            {
               // Disposing the manager disables and disposes any live recorder before the base
               // driver cleans up.
               recorder.Dispose();
            }
         }
         finally
         {
            base.Dispose(disposing);
         }
      }
      internal class SupportedClassificationsReadOnlyDictionary :
          IODevice.ICreatesDeviceDrivers
      {
         public SupportedClassificationsReadOnlyDictionary()
         {
         }

         #region ICreatesDeviceDrivers interface

         public Dictionary<Classification, Type> SupportedClassifications
         {
            get
            {
               Type deviceType = typeof(GenericMadiAudioDeviceDriver);

               // Reads the attribute declared on this class only, ignoring inherited ones.
               DeviceClassificationAttribute attribute =
                  AttributeHelpers.GetAttribute
                  <DeviceClassificationAttribute>(
                     deviceType,
                     inherit: false);

               // A new one-entry dictionary is built on every read, so a caller changing it does
               // not affect later reads.
               return new Dictionary<Classification, Type>
               {
                  { attribute.Classification, deviceType }
               };
            }
         }

         public DeviceDriverBase CreateDeviceDriver(
             Type deviceType, IHostsDevices host, int indexOnHost)
         {
            // A null type is accepted and treated as a request for this driver.
            if(deviceType != null && deviceType != typeof(GenericMadiAudioDeviceDriver))
            {
               throw new NotSupportedException(
                   $"{nameof(GenericMadiAudioDeviceDriver)} factory does not" +
                   $" support {deviceType}");
            }
            else
            {
               // Derives the recorder id from the host's Regularity, Regular and Index values.
               RecorderHostId recorderHostId = new RecorderHostId(
                   host.Regularity,
                   host.Regular,
                   host.Index);

               return new GenericMadiAudioDeviceDriver(host, recorderHostId);
            }
         }

         #endregion
      }
   }
}
