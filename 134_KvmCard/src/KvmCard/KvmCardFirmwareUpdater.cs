/*
 * Reports and starts firmware updates for a KVM card. On construction it reads the required
 * version from the firmware image beside the executable, then creates two assigner functions: one
 * pushes current and required versions to displays, the other starts an update on any input.
 * Setting CurrentVersion publishes a version entry whose status and update flag depend on whether
 * it matches the required version. An update goes to the first card held by the KvmCardManager
 * singleton, and progress comes back to displays through the update function.
 */
using PRIRORA.AssignerLib;
using PRIRORA.KvmCard;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace KvmCard
{
   internal sealed class KvmCardFirmwareUpdater
   {
      /// <summary>
      /// This path is relative to the executable directory, and both the required-version read and
      /// the default update use it, so they refer to the same image.
      /// </summary>
      private const string FirmwareFileName = "KvmCardFirmware\\FirmwareD122.bin";
      private const string VersionSearchString   = "This is the software version ";
      private static readonly SeverityTraceSource   Tracer               = new SeverityTraceSource("KvmCardFirmwareUpdater", true);
      private readonly FirmwareVersionFunction      versionFunction;
      private readonly FirmwareUpdateFunction       updateFunction;
      /// <summary>
      /// This is zero when the firmware file could not be read or parsed; SendVersion then shows an
      /// empty required version.
      /// </summary>
      private readonly ushort                       requiredVersion;

      private ushort                                currentVersion   = (ushort)0;



      internal KvmCardFirmwareUpdater()
      {
         requiredVersion = ReadRequiredVersion();
         versionFunction = new FirmwareVersionFunction();
         updateFunction = new FirmwareUpdateFunction(this);
      }

      
      
      public ushort CurrentVersion
      {
         get => currentVersion;

         // Every set publishes, even when the value has not changed. Equal versions report "Up to
         // date" and offer no update. Any difference, including a required version of zero, offers
         // an update.
         set
         {
            currentVersion = value;
            if (currentVersion == requiredVersion)
            {
               versionFunction.SendVersion(currentVersion, requiredVersion, "Up to date", false);
            }
            else
            {
               versionFunction.SendVersion(   currentVersion, requiredVersion, "Press and hold button to start update", true);
            }
         }
      }

      public ushort RequiredVersion => requiredVersion;
    

      /// <summary>
      /// A null or empty fileName falls back to the bundled image. With no card registered it
      /// returns false and never calls progress; otherwise it returns what the card reports.
      /// </summary>
      internal bool UpdateFirmware(string fileName, Action<bool, string, int> progress)
      {
         if (string.IsNullOrEmpty(fileName))
            fileName = Path.Combine(ProcessUtil.ExecutableDirectory, FirmwareFileName);

         var started = false;
         var card = Singleton<KvmCardManager>.Instance.Cards.FirstOrDefault();
         if (card != null)
         {
            started = card.UpdateFirmware(fileName, progress);
         }
         return started;
      }

      private static ushort ReadRequiredVersion()
      {
         var fileName = Path.Combine(   ProcessUtil.ExecutableDirectory,    FirmwareFileName);

         if (string.IsNullOrEmpty(fileName))
         {
            Tracer.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion error: Failed to find firmware file name.");
            return 0;
         }
         
         byte[] fileData;
         try
         {
            fileData = BinaryFileAccess.ReadFileIntoMemory(fileName);
         }
         catch (Exception ex)
         {
            Tracer.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion error: Failed to read firmware file: " + ex.Message);
            return 0;
         }

         // A linear byte search for the ASCII marker; the version text must follow it directly.
         // Both -1 and an offset of zero are treated as not found.
         int index = IndexOf(fileData, ToAsciiBytes(VersionSearchString));
         if (index <= 0)
         {
            Tracer.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion error: Could not find search string in firmware file");
            return 0;
         }

         // Reads a fixed 16-byte window after the marker and keeps the text up to the first space.
         // A window with no space, or one starting with a space, yields zero.
         string versionText = Encoding.ASCII.GetString(fileData, index + VersionSearchString.Length, 16);
         int spaceIndex = versionText.IndexOf(' ');
         if (spaceIndex <= 0)
         {
            Tracer.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion error: Could not find offset in firmware file");
            return 0;
         }

         versionText = versionText.Substring(0, spaceIndex);

         ushort version;
         try
         {
            // The text is parsed as a double and the cast truncates it. For example, the window
            // "12.7 build" gives "12.7", then 12.7, then version 12. Text that is not a number is
            // caught and yields 0.
            version = (ushort)Convert.ToDouble(versionText, System.Globalization.CultureInfo.InvariantCulture);
         }
         catch (Exception e)
         {
            Tracer.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion error: " + e.Message);
            version = 0;
         }

         return version;
      }

      private static int IndexOf(byte[] data, byte[] pattern)
      {
         if (IsInvalidSearch(data, pattern))
            return -1;

         for (var index = 0; index < data.Length; ++index)
         {
            if (MatchesAt(data, index, pattern))
               return index;
         }

         return -1;
      }

      private static bool IsInvalidSearch(byte[] data, byte[] pattern)
      {
         return data  == null
                || pattern == null
                || data.Length == 0
                || pattern.Length == 0
                || pattern.Length > data.Length;
      }

      /// <summary>
      /// The length check stops a match near the end from reading past data. For example, 5 bytes
      /// of data at offset 3 with a 3-byte pattern returns false at once.
      /// </summary>
      private static bool MatchesAt(   byte[] data, int offset, byte[] pattern)
      {
         if (pattern.Length > data.Length - offset)
            return false;

         for (var i = 0; i < pattern.Length; i++)
         {
            if (data[offset + i] != pattern[i])
               return false;
         }

         return true;
      }

      private static byte[] ToAsciiBytes(string text)
      {
         var encoding = new ASCIIEncoding();
         return encoding.GetBytes(text);
      }

   
   

      /// <summary>
      /// Output-only function: its input is marked invalid and Input ignores whatever arrives, so
      /// it only carries version data outward.
      /// </summary>
      internal sealed class FirmwareVersionFunction : AssignerFunction
      {
         internal FirmwareVersionFunction() : base("KvmCardFirmwareVersionData", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsVersionData,
            null, InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            { }

         /// <summary>
         /// A version of zero is shown as an empty string, not "0". The list always holds one
         /// entry, for connector, daisy-chain index and card zero.
         /// </summary>
         public void SendVersion(   ushort currentVersion,  ushort requiredVersion, string status,    bool updateAvailable)
         {
            var current = currentVersion   == 0
               ? string.Empty
               : currentVersion.ToString(System.Globalization.CultureInfo.InvariantCulture);
            var required = requiredVersion == 0
               ? string.Empty
               : requiredVersion.ToString(System.Globalization.CultureInfo.InvariantCulture);
            VersionListValueEventArgs versionList =
               new VersionListValueEventArgs(new VersionData[1]
               {
                  new VersionData("D122 KVM Card", current, required, status, updateAvailable, connector: 0, daisyChainIndex: 0, card: 0)
               });
            SendToDisplays(versionList);
         }

         protected override void Input(ValueEventArgs e)
         { }
      }

      internal sealed class FirmwareUpdateFunction : AssignerFunction
      {
         private readonly KvmCardFirmwareUpdater updater;

         public   FirmwareUpdateFunction(KvmCardFirmwareUpdater firmwareUpdater)
            : base("KvmCardFirmwareUpdate",
               AssignerRegularity.PerConsole,
               0,
               0, DisplayAs.DisplayAsUpdateProgress,
               null,
               InputValidity.InputValid,
               OutputValidity.OutputValid,
               DisplayUnits.DisplayUnitsUnknown,
               LedColourType.NotSet,
               true)
         {
            updater = firmwareUpdater;
         }

         /// <summary>
         /// Passed to the card as the progress callback; each call is traced and forwarded to
         /// displays as a progress popup.
         /// </summary>
         public void ReportProgress(bool inProgress, string message, int percent)
         {
            SeverityTraces.SystemEventTrace.TraceInformation("KvmCardFirmwareUpdate: in progress {0}, '{1}' ({2}%)", inProgress, message, percent);
            SendToDisplays(new ProgressPopupValueEventArgs(inProgress, message, percent));
         }

         /// <summary>
         /// Any input, whatever its value, starts an update with the bundled image. Whether the
         /// update started is not reported back.
         /// </summary>
         protected override void Input(ValueEventArgs e)
         {
            updater.UpdateFirmware(null, ReportProgress);
         }
      }
   }

}
