/*
 * Applies device settings that arrive as assigner input to one device host. A setting whose
 * classification is None clears the device at its index, and any other setting forces the device
 * through the device manager. Outcomes are written to the user action trace, and clears also post
 * a status message. A failure in one setting is logged and does not stop the remaining settings.
 */
using System;
using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace BulkIO.GenericControl
{
   sealed class SetDeviceFunction : AssignerFunction
   {
      #region Constants

      /// <summary>
      /// Event id of the trace messages written by this function.
      /// </summary>
      public const int TraceEventId = 0;

      #endregion //Constants

      private readonly IHostsDevices devicesHost;
      private readonly DeviceManager deviceManager;
      public SetDeviceFunction(AssignerRegularity regularity, int familyIndexOnParent, int indexOnHost, IHostsDevices hostsDevices, DeviceManager manager)
         : base("SetDevice", regularity, familyIndexOnParent, indexOnHost, DisplayAs.DevicesSettings, null, InputValidity.Valid, OutputValidity.Invalid, DisplayUnits.None, LedColourType.None, true)
      {
         devicesHost = hostsDevices;
         deviceManager = manager;
      }

      #region Data members

      /// <summary>
      /// This field and log both refer to the user action trace, so error traces and user action
      /// traces go to the same place.
      /// </summary>
      private static readonly SeverityTraceSource userActionTrace = SeverityTraces.UserActionTrace;

      /// <summary>
      /// Destination to which error messages should be sent.
      /// </summary>
      private static readonly SeverityTraceSource log = SeverityTraces.UserActionTrace;

      #endregion //Data members

      #region Utilities

      /// <summary>
      /// Treats a missing index as zero, so a setting without an index acts on slot 0.
      /// </summary>
      private static Int32 IntValue(Int32? value)
      {
         return value ?? 0;
      }

      #endregion //Utilities

      #region AssignerFunction overrides

      protected override void Input(ValueEventArgs valueEventArgs)
      {
         var devicesSettingsValueEventArgs = valueEventArgs as DevicesSettingsValueEventArgs;
         // Accepts only DevicesSettingsValueEventArgs. Any other args type, including null, throws
         // ArgumentException.
         if (devicesSettingsValueEventArgs == null)
         {
            throw new ArgumentException("Unexpected event args type", "valueEventArgs");
         }

         foreach (var settings in devicesSettingsValueEventArgs.DevicesSettings)
         {
            SetDevice(settings);
         }
      }

      #endregion //AssignerFunction overrides

      #region Event handlers

      private void SetDevice(DeviceSettings settings)
      {
         // Any exception is logged with TraceEventId, so one bad setting does not stop Input from
         // applying the rest.
         try
         {
            if (settings.Classification.Equals(Classification.None))
            {
               ClearDeviceAtIndex(settings.Index);
            }
            else
            {
               ForceDeviceSettings(settings);
            }
         }
         catch (Exception ex)
         {
            log.TraceEvent(TraceEventType.Error, TraceEventId, "Error setting device {0}: {1}", settings, ex);
         }
      }
      private void ForceDeviceSettings(DeviceSettings settings)
      {
         Int32 deviceIndex;
         // ForceDevice reports its outcome as a bool, and both success and failure are traced at
         // Information level.
         if (deviceManager.ForceDevice(settings, devicesHost.Id))
         {
            deviceIndex = IntValue(settings.Index);
            userActionTrace.TraceEvent(TraceEventType.Information, 0, "Forced \"{0}\" at {1}.{2}", settings.Classification, devicesHost, deviceIndex);
         }
         else
         {
            // The failure trace shows the settings index, the same one used on
            // success.
            userActionTrace.TraceEvent(TraceEventType.Information, TraceEventId, "Failed to force \"{0}\" at {1}.{2}", settings.Classification, devicesHost, IntValue(settings.Index));
         }
      }

      private void ClearDeviceAtIndex(Int32? index)
      {
         // Narrows the index to UInt16 to address the host, with a null index becoming slot 0.
         var deviceIndex = (UInt16)IntValue(index);

         var device = devicesHost.GetDeviceAtIndex(deviceIndex);
         // An empty slot is left alone, with no message and no trace.
         if (device == null)
         {
            return;
         }

         // Builds the description before clearing, so the message can name the device that was
         // removed.
         var deviceDescription = String.Format("{0} (\"{1}\")", device.Classification, device.Name);

         string message;
         // Passes the LogIfForced removal policy to the manager. Success posts an information
         // message and failure posts a warning, and each is also traced.
         if (deviceManager.ClearDevice(devicesHost.Id, deviceIndex, DeviceCollection.RemovalPolicy.LogIfForced))
         {
            message = String.Format("Cleared {0} at {1}.{2}", deviceDescription, devicesHost, deviceIndex);
            SendMessage(new MsgEventArgs(message, 15, Guid.Empty));
            userActionTrace.TraceEvent(TraceEventType.Information, 0, message);
         }
         else
         {
            message = String.Format("Failed to clear \"{0}\"", device);
            SendMessage(new WarningMsgEventArgs(message, 15, Guid.Empty));
            userActionTrace.TraceEvent(TraceEventType.Warning, TraceEventId, message);
         }
      }

      #endregion //Event handlers
   }
}
