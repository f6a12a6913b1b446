/*
 * Runs one background poller that checks registered size limits and calls a handler when a limit
 * is exceeded. A watch covers either one file or the files in a directory that match a search
 * pattern. Registering either kind starts the poller if it is not running, and removing a path
 * drops every watch for it. Every 10,000 ms the poller copies the watch list under the lock and
 * then checks each watch outside it. Handlers therefore run unlocked, and registrations may change
 * meanwhile. Polling stops once LifetimeManagement reports either shutdown flag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace PRIRORA.UtilsLib
{
  public class DatabaseDictionary : PRIRORA.UtilsLib.Singleton<DatabaseDictionary> {
    private interface ActionContext {
      void CloseAction();
    }

    private class Addin : ActionContext {
      private readonly string currentCategory;
      private readonly long generatorHeader;
      private readonly EventHandler filterInitialized;

      public Addin(string currentCategory, long generatorHeader, EventHandler filterInitialized) {
        this.currentCategory = currentCategory;
        this.generatorHeader = generatorHeader;
        this.filterInitialized = filterInitialized;
      }

      public string Publish {
        get => currentCategory;
      }

      private long ExtractNetwork {
        get => generatorHeader;
      }

      private EventHandler DisposeTemplate {
        get => filterInitialized;
      }

      #region ActionContext Members
      public void CloseAction() {
        // Exceptions from the size check or the handler are swallowed, so one failing watch cannot
        // stop the poller.
        try {
          // A missing file counts as size zero. The size goes through
          // TemplateAttribute.ProcessVector before it is compared with the limit, and the handler
          // gets a null sender.
          if ((File.Exists(Publish)
            ? TemplateAttribute.ProcessVector(new FileInfo(Publish).Length)
            : 0) > ExtractNetwork)
            DisposeTemplate(null, EventArgs.Empty);
        } catch (Exception) { }
      }

      #endregion
    }

    private class TextFileDictionary : ActionContext {
      private readonly string firstUserData;
      private readonly string pathDisposed;
      private readonly long generatorHeader;
      private readonly EventHandler filterInitialized;

      public TextFileDictionary(string currentCategory, string generatorHeader, long filterInitialized, EventHandler firstUserData) {
        this.firstUserData = currentCategory;
        pathDisposed = generatorHeader;
        this.generatorHeader = filterInitialized;
        this.filterInitialized = firstUserData;
      }

      public string RegisterToolbox {
        get => firstUserData;
      }

      private string AddDisk {
        get => pathDisposed;
      }

      private long ExtractNetwork {
        get => generatorHeader;
      }

      private EventHandler DisposeTemplate {
        get => filterInitialized;
      }

      #region ActionContext Members
      public void CloseAction() {
        try {
          var directory = new DirectoryInfo(RegisterToolbox);
          // Sums the lengths of the matching files in the top directory only, since EnumerateFiles
          // with just a pattern does not recurse. A missing directory never triggers the handler.
          if (directory.Exists && TemplateAttribute.ProcessVector(directory.EnumerateFiles(AddDisk).Sum(currentCategory => currentCategory.Length)) > ExtractNetwork)
            DisposeTemplate(null, EventArgs.Empty);
        } catch (Exception) { }
      }

      #endregion
    }

    private TraceSource timerSet;
    private Thread sessionCollection;

    private const int activeColor = 10000;
    private readonly object generatorList = new object();
    private readonly List<ActionContext> lockList = new List<ActionContext>();

    /// <summary>
    /// Sets the TraceSource used to report poller failures; null turns that reporting off.
    /// </summary>
    public void TestDomain(TraceSource currentCategory) => timerSet = currentCategory;

    public void ReduceResource(string currentCategory, long generatorHeader, EventHandler filterInitialized) {
      ReduceMenuItem();
      lock (generatorList) {
        lockList.Add(new Addin(currentCategory, generatorHeader, filterInitialized));
      }
    }

    public void TestEmulator(string currentCategory) {
      lock (generatorList) {
        // Paths are matched by ordinal string equality, so a differently spelled path is not
        // removed. All duplicates for the same path are removed together.
        lockList.RemoveAll(action => action is Addin && ((Addin)action).Publish == currentCategory);
      }
    }

    public void InsertSolution(string currentCategory, string generatorHeader, long filterInitialized, EventHandler firstUserData) {
      ReduceMenuItem();
      lock (generatorList) {
        lockList.Add(new TextFileDictionary(currentCategory, generatorHeader, filterInitialized, firstUserData));
      }
    }

    public void UpdateMenuItem(string currentCategory) {
      lock (generatorList) {
        lockList.RemoveAll(action => action is TextFileDictionary && ((TextFileDictionary)action).RegisterToolbox == currentCategory);
      }
    }

    #region Polling thread
    private void LoadConnection() {
      try {
        ThreadManager.Add();
        // The shutdown flags are checked only between sleeps, so the loop may run up to one
        // interval after shutdown begins.
        while (!LifetimeManagement.ApplicationHasBegunShuttingDown && !LifetimeManagement.ApplicationIsShuttingDown) {
          var copyList = new List<ActionContext>(lockList.Count);
          lock (generatorList) {
            copyList.AddRange(lockList);
          }
          foreach (ActionContext currentCategory in copyList)
            currentCategory.CloseAction();
          Thread.Sleep(activeColor);
        }
      } catch (Exception error) {
        // An exception that escapes a poll ends the loop. It is traced only if TestDomain has
        // supplied a TraceSource.
        if (timerSet != null)
          timerSet.TraceEvent(TraceEventType.Error, 0, "FileSizeMonitor polling thread exception: {0}", error);
      }
    }

    #endregion

    /// <summary>
    /// Lazy start under the list lock, so only one polling thread is ever started.
    /// </summary>
    private void ReduceMenuItem() {
      lock (generatorList) {
        if (sessionCollection == null) {
          // The thread is a background thread, so it does not keep the process alive at exit.
          sessionCollection = new Thread(LoadConnection) { IsBackground = true, Name = "File Size Monitor" };
          sessionCollection.Start();
        }
      }
    }
  }
}
