/*
 * Reads display metadata for project archives. The constructor registers three zip entries with
 * SerializedObjectZipHelper: a binary-serialized ProjectInfo in "Clients.dat", a ProjectMetadata
 * in "Info.xml" and ArchiveNotes in "Notes.xml". UncheckMethod first lets the base fill the
 * display name and comment notes. It then overlays fields from whichever objects the archive
 * holds, preferring Info.xml and falling back to the older Clients.dat layout. Errors while
 * reading the archive are traced, and the partly filled result is still returned.
 */
using PRIRORA.ProjectLib;
using PRIRORA.ProjectLib.ClientMgr.ClientSideMgr;
using PRIRORA.TalbeVik.FileSystem;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace Project
{
  /// <summary>
  /// This class is in the Project namespace due to the fact that PRIRORA.ProjectLib.Metadata objs write their type
  /// as Project.DockingPanel2 due to that being the Ctrl which originated them.
  /// </summary>
  public class MenuItemFactoryServerLayout : RegistryConverterServerLayout
  {
    #region Static data
    /// <summary>
    /// Shared by all instances; only warning-level and higher events pass.
    /// </summary>
    private static readonly SeverityTraceSource sourceGenerator = new SeverityTraceSource("ProjectMetadataReader", SourceLevels.Warning, true, false);

    #endregion

    #region Private const data
    private const string timerInstance = "CurrentXML";
    private const string firstKeywords = "LegacyBin";
    private const string outputLength = "ProjXMLUserNotes";

    #endregion

    #region Private data

    readonly SerializedObjectZipHelper SerializedObjectZipHelper = new SerializedObjectZipHelper();

    #endregion

    #region Default ctor

    public MenuItemFactoryServerLayout()
    {
      // this addition pair of objs first inserted in v3.1
      TextFileStreamServerLayout BinToSerial = new TextFileStreamServerLayout();
      // Binary deserialization of Clients.dat goes through TextFileStreamServerLayout so old type
      // names stored in it can resolve.
      SerializedObjectZipHelper.AddObjectData(new SerializedObjectZipHelper.ObjectData {ObjectId = firstKeywords, ObjectType = typeof (ProjectInfo), Serializer = SerializerType.BinaryFormatter, BinSerializerBinder = BinToSerial, ZipEntry = "Clients.dat"});
      SerializedObjectZipHelper.AddObjectData(new SerializedObjectZipHelper.ObjectData {ObjectId = timerInstance, ObjectType = typeof (ProjectMetadata), Serializer = SerializerType.DataContractSerializer, ZipEntry = "Info.xml"});
      SerializedObjectZipHelper.AddObjectData(new SerializedObjectZipHelper.ObjectData {ObjectId = outputLength, ObjectType = typeof (ArchiveNotes), Serializer = SerializerType.DataContractSerializer, ZipEntry = "Notes.xml"});
	}

    #endregion

    #region Public methods

    public override FileMetadata UncheckMethod(string path)
    {
      // let base do the .XML or .PRJ..(special case)
      FileMetadata ret = base.UncheckMethod(path);

      // and we finish it up for .XPRJ
      try
      {
        Dictionary<string, SerializedObjectZipHelper.ObjectData> dicObjects = SerializedObjectZipHelper.GetObjectsFromZip(path);

        // Info.xml wins over Clients.dat: when it is present, the legacy branch is not reached
        // even if Clients.dat also exists.
        if (dicObjects.ContainsKey(timerInstance))
        {
          ProjectMetadata projMD = (ProjectMetadata)dicObjects[timerInstance].TheObject;

          // Null or empty strings become "Unknown" so model, sample rate and system info are never
          // shown blank.
          ret.Model = (string.IsNullOrEmpty(projMD.SystemModelStr)) ? "Unknown" : projMD.SystemModelStr;
          ret.SampleRate = (string.IsNullOrEmpty(projMD.SystemSampleRateStr)) ? "Unknown" : projMD.SystemSampleRateStr;
          ret.SystemInfo = (string.IsNullOrEmpty(projMD.SystemInfoStr)) ? "Unknown" : projMD.SystemInfoStr;
          ret.ModTime = projMD.LastSavedTime.ToString();
          // For example, MajorVersion 3 and MinorVersion 1 give "V3.1".
          ret.DataVersionInfo = "V" + projMD.MajorVersion + "." + projMD.MinorVersion;
          ret.SystemVersionInfo = projMD.SystemSoftwareVersionsStr;
          // Broadcast is checked before Live, so a model in both families is reported as
          // Broadcast; a model in neither gives Undetermined.
          ret.Product = (projMD.SystemModel.IsInBroadcastFamily()) ? FileMetadata.ProductFamily.Broadcast : (projMD.SystemModel.IsInLiveFamily()) ? FileMetadata.ProductFamily.Live : FileMetadata.ProductFamily.Undetermined;

          if (dicObjects.ContainsKey(outputLength))
          {
            ArchiveNotes dto = (ArchiveNotes)dicObjects[outputLength].TheObject;
            // Notes from Notes.xml replace the zip comment the base stored; without that entry,
            // the base's notes remain.
            ret.Notes = dto.UserEditableNotes;
          }
        }
          #region pre 3.1 formats
        else if (dicObjects.ContainsKey(firstKeywords))
        {
          ProjectInfo projInfo = (ProjectInfo)dicObjects[firstKeywords].TheObject;

          // This layout is given the fixed FS48 rate's display name for both SystemInfo and
          // SampleRate.
          ret.SystemInfo = ProjectMetadata.MakeSystemInfoStr(projInfo.SystemModel.ToString(), PRIRORA.DisplayUtils.DisplayNames.SampleRateDisplayNames.ToDisplayName(SampleRate.FS48));
          ret.Model = projInfo.SystemModel.ToString();
          ret.SampleRate = PRIRORA.DisplayUtils.DisplayNames.SampleRateDisplayNames.ToDisplayName(SampleRate.FS48);

          // added in V2.0
          ret.ModTime = File.GetLastWriteTime(path).ToString();
          ret.DataVersionInfo = "V" + projInfo.MajorVersion + "." + projInfo.MinorVersion;
          ret.SystemVersionInfo = projInfo.SystemSoftwareVersion;
          ret.Product = FileMetadata.ProductFamily.Live;  // must be
        }

        #endregion
      }
      catch (Exception ex)
      {
        // Only the message is logged; fields set before the failure stay in ret.
        sourceGenerator.TraceEvent(TraceEventType.Error, 0, "Problems getting metadata for item {0}: {1}", path, ex.Message);
      }

      return ret;
    }
    #endregion Public Methods

    #region RegistryConverterServerLayout overrides

    protected override string GenerateDockingPane(string path)
    {
      // Strips the last extension, e.g. "Show.xprj" gives "Show". A name with no dot, or whose
      // only dot is at index 0 such as ".xprj", is returned unchanged.
      int lastDot = path.LastIndexOf('.');
      if (lastDot > 0)
        return path.Substring(0, lastDot);

      return path;
    }

    #endregion
  }
}
