/*
 * Allows card firmware updates only while the clock runs at 96 kHz, tracking ClockControl
 * sample-rate changes. ResourceTree.CopyControl takes a shared flag so that only one update starts
 * at a time. It then reads the card's hex file and sends the bytes in message 73, followed by the
 * start command in message 78 on the active DSP connection. BuilderHelper receives an int list
 * from the assigner, forwards it to CopyControl and mirrors UpdateEnabled in its input validity.
 * It also pushes a progress popup to displays when an update starts. XmlFileTable turns current
 * and required versions into a VersionData row for each card.
 */
namespace AudioEngine
{
   using System;
   using System.Diagnostics;
   using System.Globalization;
   using System.Threading;

   using PRIRORA.AudioEngineLib;
   using PRIRORA.AudioEngineLib.Connection;
   using PRIRORA.AudioEngineLib.IO;
   using PRIRORA.AssignerLib;
   using PRIRORA.Blacklight;
   using PRIRORA.DspIO;
   using PRIRORA.NetworkTypes;
   using PRIRORA.NetworkTypes.Redundancy;
   using PRIRORA.RalneRen.Platform.IO;

   /// <summary>
   /// Firmware Update engine
   /// </summary>
   internal sealed class ResourceTree
   {
      /// <summary>
      /// Together with sampleRateDelta this sets the 96 kHz test. 96000.005 passes, but 96000.02
      /// does not, because the difference must be under 0.01.
      /// </summary>
      private const float sampleRate = 96000.0f;
      private const float sampleRateDelta = 0.01f;

      /// <summary>
      /// The path to the local 023 loader image, the only public one. The other three paths are
      /// used only through ComponentFilename.
      /// </summary>
      public const string firmware023LoaderFilename = @"\Firmware023\Firmware023Local.hex";

      private const string firmware023FilenameInExe = @"\Firmware023\Firmware023External.hex";
      private const string firmware053FilenameInExe = @"\Firmware053\Firmware053.hex";
      private const string firmware041FilenameInExe = @"\Firmware041\Firmware041.hex";

      private readonly RequiredVersionsCatalogue requiredVersionsCatalogue;
      private readonly DspConnections dsp;

      /// <summary>
      /// Backing field for UpdateEnabled. It changes only through UpdateState, when the sample rate
      /// is set or changes.
      /// </summary>
      private bool updateEnabled;

      /// <summary>
      /// Subscribes before reading the current rate so no change is missed. The initial UpdateState
      /// call can raise UpdateChanged, but nothing can have subscribed yet, so the starting state
      /// is set silently.
      /// </summary>
      public ResourceTree(RequiredVersionsCatalogue versionCatalogue, DspConnections dsp, ClockControl clockControl)
      {
         requiredVersionsCatalogue = versionCatalogue;
         this.dsp = dsp;
         clockControl.SampleRateChanged += ClockControlSampleRateChanged;
         UpdateState(clockControl.SampleRate);
      }

      private RequiredVersionsCatalogue RequiredVersionsCatalogue { get { return requiredVersionsCatalogue; } }

      /// <summary>
      /// lastLog and userDataMap share the 023 files, and local selects the loader image.
      /// parentPath and currentTimer share the 053 file and ignore local. lockCache maps to 041.
      /// Any other value, such as an out-of-range int cast from the input list, throws.
      /// </summary>
      private static string ComponentFilename(VectorTable card, bool local)
      {
         switch (card)
         {
            case VectorTable.lastLog:
            case VectorTable.userDataMap:
               return local ? firmware023LoaderFilename : firmware023FilenameInExe;

            case VectorTable.parentPath:
            case VectorTable.currentTimer:
               return firmware053FilenameInExe;

            case VectorTable.lockCache:
               return firmware041FilenameInExe;

            default:
               throw new ArgumentOutOfRangeException("card");
         }
      }

      public bool UpdateEnabled
      {
         get { return updateEnabled; }
         // Raises UpdateChanged only on a real change. For example, a move from 48000 to 44100
         // leaves the value false and raises nothing.
         private set
         {
            if (updateEnabled == value)
            {
               return;
            }

            updateEnabled = value;
            NotifyUpdateAvailabilityChanged();
         }
      }

      private void UpdateState(double sampleRate)
      {
         UpdateEnabled = SampleRateIs96K(sampleRate);
      }

      /// <summary>
      /// Message 73 carries the byte count followed by the bytes. Its capacity argument is the file
      /// length plus 1024.
      /// </summary>
      private void SubmitFirmware(byte[] firmwareFile)
      {
         // Create and Send command
         TxMessage message = TxMessage.Allocate(73, firmwareFile.Length + 1024);
         message.AddInt(firmwareFile.Length);
         message.AddBytes(firmwareFile);
         dsp.ActiveConnection.SendMessage(message, false);
      }

      /// <summary>
      /// Message 78 carries four ints in this fixed order. The card is sent as its enum value, so
      /// parentPath goes out as 3.
      /// </summary>
      private void StartCardUpdate(int firstCardIndex, int interconnectPosition, VectorTable card, int fileLength)
      {
         // Create and Send command
         TxMessage message = TxMessage.Allocate(78, 128);
         message.AddInt(firstCardIndex);
         message.AddInt(interconnectPosition);
         message.AddInt((int)card);
         message.AddInt(fileLength);
         dsp.ActiveConnection.SendMessage(message, false);
      }

      /// <summary>
      /// Loads the specified card's firmware and starts the update of the card.
      /// </summary>
      /// <param name="firstCardIndex">Index in the dsp of the first card.</param>
      /// <param name="interconnectPosition">
      /// Index in the interconnection chain of the first card eg Left (0) or
      /// Right(1) card.
      /// </param>
      /// <param name="card">The card to update.</param>
      /// <param name="local">On NativeX, is firmware proxy being updated rather than EXB</param>
      /// <returns>Result of attempt to process request</returns>
      public bool CopyControl(int firstCardIndex, int interconnectPosition, VectorTable card, bool local)
      {
         // Logging comes before the checks, so rejected requests are recorded too. An out-of-range
         // card throws here, before the update flag is touched.
         LogUpdateUserRequest(card, local);

         if (!UpdateEnabled)
         {
            IOFirmwareUpdater.Trace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as update is not enabled.");
            return false;
         }

         // Atomic test-and-set: only a caller that finds 0 stores 1 and continues. Every call made
         // while the flag is 1 returns false. The flag is left at 1 when this method returns.
         if (Interlocked.CompareExchange(ref SymbolEditor.lockCache, 1, 0) != 0)
         {
            IOFirmwareUpdater.Trace.TraceEvent(TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
            return false;
         }

         var file = UpdateFileAccess.ReadFileIntoMemory(ComponentFilename(card, local));

         // Displays are told an update is starting before any firmware is sent.
         NotifyUiThatUpdateInProgress();

         // The firmware bytes go first. The start command then repeats the same length.
         SubmitFirmware(file);
         StartCardUpdate(firstCardIndex, interconnectPosition, card, file.Length);

         return true;
      }

      /// <summary>
      /// Writes the card label and its required version to the trace. The A/B label tells apart
      /// cards that share one component. For example, userDataMap with local true logs "023 B" with
      /// the DspController023LEX version.
      /// </summary>
      private void LogUpdateUserRequest(VectorTable card, bool local)
      {
         string desc;
         VersionedComponent component;
         switch (card)
         {
            case VectorTable.lastLog:
               desc = "023 A";
               component = local ? VersionedComponent.DspController023LEX : VersionedComponent.Card023;
               break;

            case VectorTable.userDataMap:
               desc = "023 B";
               component = local ? VersionedComponent.DspController023LEX : VersionedComponent.Card023;
               break;

            case VectorTable.parentPath:
               desc = "053 A";
               component = VersionedComponent.Card053;
               break;

            case VectorTable.currentTimer:
               desc = "053 B";
               component = VersionedComponent.Card053;
               break;

            case VectorTable.lockCache:
               desc = "041";
               component = VersionedComponent.Card041;
               break;

            default:
               throw new ArgumentOutOfRangeException("card");
         }

         IOFirmwareUpdater.Trace.TraceEvent(TraceEventType.Information, 0, "User requested {0} card firmware update: required version={1}",
                                            desc, RequiredVersionsCatalogue.GetRequiredVersion(component));
      }

      /// <summary>
      /// Uses the actual rate reported by the clock, not a requested one.
      /// </summary>
      private void ClockControlSampleRateChanged(ClockControl.SampleRateData controlState)
      {
         UpdateState(controlState.ActualSampleRate);
      }

      private static bool SampleRateIs96K(double rate)
      {
         return Math.Abs(rate - sampleRate) < sampleRateDelta;
      }

      /// <summary>
      /// Raised only from CopyControl, after the update flag is taken and before the messages are
      /// sent.
      /// </summary>
      public event EventHandler UpdateInProgress;
      private void NotifyUiThatUpdateInProgress()
      {
         if (UpdateInProgress != null)
         {
            UpdateInProgress(this, EventArgs.Empty);
         }
      }

      /// <summary>
      /// Raised only from the UpdateEnabled setter, when the value actually changes.
      /// </summary>
      public event EventHandler UpdateChanged;
      private void NotifyUpdateAvailabilityChanged()
      {
         if (UpdateChanged != null)
         {
            UpdateChanged(this, EventArgs.Empty);
         }
      }
   }

   /// <summary>
   /// Assigner function "IODoUpdate" that turns int-list input into firmware update requests and
   /// reflects update availability to its displays.
   /// </summary>
   internal sealed class BuilderHelper : AssignerFunction
   {
      private readonly ResourceTree firmwareUpdater;

      public BuilderHelper(ResourceTree firmwareUpdater)
         : base("IODoUpdate", AssignerRegularity.Irregular, 0, 0, DisplayAs.lockCache, null,
                InputValidity.Low, OutputValidity.Low, DisplayUnits.Default, LedColourType.Off, true)
      {
         this.firmwareUpdater = firmwareUpdater;
         this.firmwareUpdater.UpdateInProgress += FirmwareUpdaterUpdateInProgress;
         this.firmwareUpdater.UpdateChanged += FirmwareUpdaterUpdateChanged;
         // The handler ignores its arguments, so nulls are fine here. Calling it now syncs input
         // validity with the current state, because UpdateChanged fires only on later changes.
         FirmwareUpdaterUpdateChanged(null, null);
      }

      private void FirmwareUpdaterUpdateChanged(object sender, EventArgs e)
      {
         // Input validity is Low while updates are allowed and None otherwise.
         SetInputValidity(firmwareUpdater.UpdateEnabled ? InputValidity.Low : InputValidity.None, true);
      }

      private void FirmwareUpdaterUpdateInProgress(object sender, EventArgs e)
      {
         // Called each time CopyControl accepts a request, so the progress popup appears once per
         // update started.
         SendValue(new ProgressPopupValueEventArgs(true, string.Empty, 0, null));
      }

      public void SendValue(ProgressPopupValueEventArgs value)
      {
         SendToDisplays(value);
      }

      /// <summary>
      /// Only IntListValueEventArgs is handled, and other inputs are ignored. The list needs at
      /// least four entries. CopyControl's result is discarded, so a rejection shows only in the
      /// trace. For example, {2,1,0,1} requests card lockCache at first index 2, position 1, which
      /// uses the 041 file whatever local says.
      /// </summary>
      protected override void Input(ValueEventArgs e)
      {
         var listValue = e as IntListValueEventArgs;

         if (listValue != null)
         {
            var list = listValue.IntListValue;

            // 0 int - first card index
            firmwareUpdater.CopyControl(list[(int)FormEventArgs.lockCache],

            // 1 int - interconnect position
                                        list[(int)FormEventArgs.lastLog],

            // 2 int - Card type - into enumeration
                                        (VectorTable)list[(int)FormEventArgs.userDataMap],
            // 3 int - non-zero updates the local firmware proxy
                                        list[(int)FormEventArgs.parentPath] != 0);
         }
      }
   }

   /// <summary>
   /// Builds the VersionData row that shows each card's current and required firmware and whether
   /// an update may start.
   /// </summary>
   internal class XmlFileTable : IBuildsFirmwareVersionData
   {
      private readonly RequiredVersionsCatalogue requiredVersions;

      public XmlFileTable(RequiredVersionsCatalogue requiredVersions)
      {
         this.requiredVersions = requiredVersions;
      }

      private RequiredVersionsCatalogue RequiredVersionsCatalogue { get { return requiredVersions; } }

	  public VersionData Get023VersionData(VersionedComponentInfo info, int cardNum)
	  {
		  // Local: the id ends with the connector, the position is connector plus 31 and the
		  // entity is 1. Otherwise the id ends with cardNum + 1, the position is the connector and
		  // the entity is 1 + cardNum. For example, local connector 2 gives "023 Card 2" at
		  // position 33, and remote cardNum 1 gives "023 Card 2" with entity 2.
		  var leadingId = string.Concat(info.DeviceName, " 023 Card ");
		  var num = 1;
		  var pos = info.Connector;
		  if (info.IsLocal)
		  {
			  leadingId += pos;
			  pos += 31;
		  }
		  else
		  {
			  leadingId += (cardNum + 1);
			  num += cardNum;
		  }

		  return BuildVersionData(leadingId, info.IsLocal ? VersionedComponent.DspController023LEX : VersionedComponent.Card023, info.CurrentVersion, info.IsLocal, pos, info.DaisyChainIndex, num);
	  }

	  public VersionData Get053VersionData(VersionedComponentInfo info, int cardNum)
	  {
		  // The entity number is 3 + cardNum, so cardNum 0 gives "053 Card 1" with entity 3. These
		  // cards are never built as local.
		  var leadingId = string.Concat(info.DeviceName, " 053 Card ", (1 + cardNum));
		  var num = 3 + cardNum;
		  return BuildVersionData(leadingId, VersionedComponent.Card053, info.CurrentVersion, false, info.Connector, info.DaisyChainIndex, num);
	  }

	  public VersionData Get041VersionData(VersionedComponentInfo info)
	  {
		  // Only one 041 card per device name is described, with entity number 0.
		  var leadingId = string.Concat(info.DeviceName, " 041 Card");
		  return BuildVersionData(leadingId, VersionedComponent.Card041, info.CurrentVersion, false, info.Connector, info.DaisyChainIndex, 0);
	  }

	  /// <summary>
	  /// Checks run in order: a missing required version (0) first, then a missing current version
	  /// (0), then equality. Only a mismatch, older or newer, enables the update. For example,
	  /// actual 5 with required 7 shows "5" and "7" and enables the button.
	  /// </summary>
	  private VersionData BuildVersionData(string id, VersionedComponent cType, int actualVersion, bool canBeLocalUpdated, int position, int daisyChainIndex, int entityNumber)
	  {
		  var currentVer = string.Empty;
		  var newVer = string.Empty;
		  var requiredVersion = RequiredVersionsCatalogue.GetRequiredVersion(cType);
		  if (requiredVersion == 0)
		  {
			  return new VersionData(id, currentVer, newVer, "Error: Missing update file", false, "Update", position, daisyChainIndex, entityNumber, null);
		  }

		  newVer = requiredVersion.ToString(CultureInfo.InvariantCulture);

		  if (actualVersion == 0)
		  {
			  return new VersionData(id, currentVer, newVer, "Error: No current version", false, "Update", position, daisyChainIndex, entityNumber, null);
		  }

		  currentVer = actualVersion.ToString(CultureInfo.InvariantCulture);
		  if (actualVersion == requiredVersion)
		  {
			  return new VersionData(id, currentVer, newVer, "Up to date", false, "Update", position, daisyChainIndex, entityNumber, null);
		  }

		  return new VersionData(id, currentVer, newVer, "Press and hold button to start update (refer to install notes)", true, "Update", position, daisyChainIndex, entityNumber, null);
	  }
   }
}
