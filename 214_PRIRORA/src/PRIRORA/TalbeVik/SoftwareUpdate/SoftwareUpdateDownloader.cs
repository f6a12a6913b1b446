/*
 * A process-wide downloader starts update checks and update-file downloads as worker objects and
 * keeps each running worker in a locked list. CheckForUpdateFileAsync and DownloadUpdateFileAsync
 * build a worker, whose constructor starts the web request at once, and then store it. When the
 * worker finishes or times out it calls CheckComponent, which removes it from the list and
 * disposes it. Callers get results only through their callbacks, wrapped in the three read-only
 * data classes, and Dispose tears down every worker still listed.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.TalbeVik.SoftwareUpdate
{
  /// <summary>
  /// Result of an update check: on success the status is OK, the error is empty and the file name
  /// holds the response body; on any failure the file name is empty.
  /// </summary>
  public class UpdateCheckCompletedData
  {
    readonly System.Net.HttpStatusCode _HttpStatusCode;
    readonly string _ErrorString;
    readonly string _UpdateFileName;

    public UpdateCheckCompletedData(System.Net.HttpStatusCode httpStatusCode, string errorString, string updateFileName)
    {
      _HttpStatusCode = httpStatusCode;
      _ErrorString = errorString;
      _UpdateFileName = updateFileName;
    }

    public System.Net.HttpStatusCode HttpStatusCode => _HttpStatusCode;
    public string ErrorString => _ErrorString;
    public string UpdateFileName => _UpdateFileName;
  }

  public class DownloadProgressChangedData
  {
    readonly int _ProgressPercentage;

    public DownloadProgressChangedData(int progressPercentage)
    {
      _ProgressPercentage = progressPercentage;
    }

    public int ProgressPercentage => _ProgressPercentage;
  }

  public class DownloadDataCompletedData
  {
    readonly bool _Succeeded;
    readonly string _ErrorString;
    readonly byte[] _Data;

    public DownloadDataCompletedData(bool succeeded, string errorString, byte[] data)
    {
      _Succeeded = succeeded;
      _ErrorString = errorString;
      _Data = data;
    }

    public bool Succeeded => _Succeeded;
    public string ErrorString => _ErrorString;
    /// <summary>
    /// Array.AsReadOnly wraps the stored array without copying it, and a fresh wrapper is made on
    /// each access.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<byte> Data => Array.AsReadOnly(_Data);
  }

  public sealed class SoftwareUpdateDownloader : IDisposable
  {
    /// <summary>
    /// Lazy&lt;T&gt; in its default mode creates the shared instance once, thread-safely, on first
    /// read of Instance.
    /// </summary>
    static readonly Lazy<SoftwareUpdateDownloader> Lazy = new Lazy<SoftwareUpdateDownloader>(() => new SoftwareUpdateDownloader());
    /// <summary>
    /// Workers still running; every access locks this list because completion and timer callbacks
    /// arrive on other threads.
    /// </summary>
    readonly List<global::PRIRORA.TalbeVik.UpdateCheckWorkerBase> _Workers = new List<global::PRIRORA.TalbeVik.UpdateCheckWorkerBase>();

    public SoftwareUpdateDownloader()
    {
    }

    public static SoftwareUpdateDownloader Instance => Lazy.Value;

    public void CheckForUpdateFileAsync(SoftwareData softwareData, UpdateCheckCompletedCallback updateCheckCompleted)
    {
      lock (_Workers)
      {
        _Workers.Add(new global::PRIRORA.TalbeVik.UpdateCheckWorker(this, softwareData, updateCheckCompleted));
      }
    }

    public void DownloadUpdateFileAsync(string fileName, DownloadProgressChangedCallback downloadProgressChanged, DownloadDataCompletedCallback downloadDataCompleted)
    {
      lock (_Workers)
      {
        _Workers.Add(new global::PRIRORA.TalbeVik.UpdateFileDownloadWorker(this, fileName, downloadProgressChanged, downloadDataCompleted));
      }
    }

    public void Dispose()
    {
      lock (_Workers)
      {
        foreach (var worker in _Workers)
          worker.Dispose();
        _Workers.Clear();
      }
    }

    /// <summary>
    /// Called by a worker from its own completion or timeout handler, so a finished worker leaves
    /// the list and is not disposed a second time by Dispose.
    /// </summary>
    internal void CheckComponent(global::PRIRORA.TalbeVik.UpdateCheckWorkerBase worker)
    {
      lock (_Workers)
      {
        _Workers.Remove(worker);
        worker.Dispose();
      }
    }
  }
}
