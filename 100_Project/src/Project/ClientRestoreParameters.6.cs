/*
 * Captures once, at construction, where a client's previous data could be restored from, and picks
 * one source. The constructor fetches the last saved background directory. Init then reads the
 * server's project path and checks whether that file exists. It works out whether the path sits on
 * a drive other than C or D, whether the data counts as missing during boot, and records the
 * background directory if it exists. DetermineSource then ranks the options. Only the constructor
 * calls Init, so none of these values change afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
  class ClientRestoreParameters
  {
    readonly SeverityTraceSource trace;
    readonly DirectoryInfo lastSavedDir;
    bool zipPathExists;
    bool bgndPathExists;
    string curZipDataPath;
    string curBgndPath;
    bool zipDataIsMissingDuringBoot;
    bool zipDataOnUsb;
    RestoreSource source;

    public ClientRestoreParameters (SeverityTraceSource trace)
    {
      this.trace = trace;
      lastSavedDir = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Background.GetLastSavedDir ();
      Init ();
    }
    public enum RestoreSource
    {
      None,
      Background,
      ZipData
    }
    public string CurZipDataPath
    {
      get { return curZipDataPath; }
      private set
      {
        curZipDataPath = value;
      }
    }
    public string CurBgndPath
    {
      get { return curBgndPath; }
      private set
      {
        curBgndPath = value;
      }
    }

    public bool ZipDataIsMissingDuringBoot
    {
      get { return zipDataIsMissingDuringBoot; }
      private set
      {
        zipDataIsMissingDuringBoot = value;
      }
    }

    public bool ZipDataOnUsb
    {
      get { return zipDataOnUsb; }
      private set
      {
        zipDataOnUsb = value;
      }
    }

    public RestoreSource Source
    {
      get { return source; }
      private set
      {
        source = value;
      }
    }

    public bool HasSomethingToRestore => Source != RestoreSource.None;

    void Init ()
    {
      try
      {
        // Figure out the current state of the system with regard to 
        // Restore Parameters
        // 1) CurZipDataPath == the project path held in the server state
        CurZipDataPath = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.State.ProjectPath;
        // 2) ZipPathExists == true, if that path is a file and exists.
        zipPathExists = File.Exists (CurZipDataPath);

        // Must run before IsZipDataMissingDuringBoot, which reads ZipDataOnUsb and zipPathExists.
        ZipDataOnUsb = IsZipDataOnUsb ();
        ZipDataIsMissingDuringBoot = IsZipDataMissingDuringBoot ();
        // 3) CurBgndPath == currently stored path IF it exists
        if (lastSavedDir != null && lastSavedDir.Exists)
        {
          CurBgndPath = lastSavedDir.FullName;
          // bgndPathExists is set only here, so it stays false when the directory is null or
          // absent.
          bgndPathExists = ! string.IsNullOrWhiteSpace (CurBgndPath);
        }
        Source = DetermineSource ();

      }
      catch (Exception ex)
      {
        trace.TraceEvent (TraceEventType.Error, 0,
                                 "ClientRestoreParameters.Init: encountered exception: {0}", ex);
        // The exception is logged and then rethrown, so construction fails and no half-filled
        // instance is returned.
        throw;
      }
    }
    RestoreSource DetermineSource ()
    {
      if (ZipDataIsMissingDuringBoot)
        return RestoreSource.None;
      // Background wins only when it was written later than the zip file. If the zip file is
      // absent its time counts as DateTime.MinValue, so any existing background directory is
      // newer.
      if (bgndPathExists && IsBackgroundNewer ())
        return RestoreSource.Background;
      if (zipPathExists)
        return RestoreSource.ZipData;
      return RestoreSource.None;
    }
    bool IsZipDataOnUsb ()
    {
      // An empty path counts as "c", so it is not treated as USB. Otherwise the lower-cased first
      // character of the root is used: "E:\show.zip" gives "e", which returns true.
      var driveLetter = string.IsNullOrWhiteSpace (CurZipDataPath) ? "c" : Path.GetPathRoot (CurZipDataPath)[0].ToString ()
                                                                           .ToLower ();
      return driveLetter != "c" && driveLetter != "d";
    }
    bool IsBackgroundNewer ()
    {
      var zipDataTimeWritten = zipPathExists
                                 ? File.GetLastWriteTime (CurZipDataPath)
                                 : DateTime.MinValue;
      return bgndPathExists && lastSavedDir.LastWriteTime > zipDataTimeWritten;
    }
    bool IsZipDataMissingDuringBoot ()
    {
      // DetachContext is called on every check, but its negated result is returned only when the
      // zip path is on USB and the file does not exist.
      var wasMissing = ! Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Clients.DetachContext ();
      if (ZipDataOnUsb && ! zipPathExists)
        return wasMissing;

      return false;
    }
  }

}
