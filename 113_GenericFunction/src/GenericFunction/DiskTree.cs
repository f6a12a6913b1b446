namespace PRIRORA.GenericFunctionLib
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Runtime.Serialization;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Xml;

  using PRIRORA.CmdInterp;

  using PRIRORA.AssignerLib;
  using PRIRORA.GenericFunctionLib;
  using PRIRORA.NetworkTypes;
  using PRIRORA.Severity;
  using PRIRORA.UtilsLib;

  using Utils;

  /// <summary>
  /// The set of functions associated with this command.
  /// </summary>
  public class DiskTree : ConfigAttribute
  {
    /// <summary>
    /// The trace source.
    /// </summary>
    private static readonly SeverityTraceSource ReasonPosition = new SeverityTraceSource("ConsoleStorageGenericStorage", true);
    
    /// <summary>
    /// The settings file.
    /// </summary>
    private static readonly string SettingsFileName = Path.Combine(BookmarkTreePaneSite.ChangeDrive, ProcessUtil.ExecutableName + categoryHeader + ".cfg");
    
    /// <summary>
    /// Stores the commands for the function toolserver.
    /// </summary>
    private static readonly List<DiskTree> Commands = new List<DiskTree>();

    /// <summary>
    /// Category of the commands.
    /// </summary>
    private const string categoryHeader = "ConsoleStorage";

    /// <summary>
    /// The timer used to persist changes.
    /// </summary>
    private static Timer saveChanges = null;

    /// <summary>
    /// Whether settings have been initialised.
    /// </summary>
    private static bool initialisedFromFile = false;

    /// <summary>
    /// The save action that we use to save the file when
    /// solution is closing, or on a timer.
    /// </summary>
    private static Action saveAction;

    /// <summary>
    /// Time to wait before saving during a reset of the timer.
    /// </summary>
    private const int saveWaitTime = 5000;

    /// <summary>
    /// Initializes static members of the DiskTree class.
    /// </summary>
    static DiskTree()
    {
      // Registers LOAD and SAVE once per type, before any instance exists.
      SetupCommands();
    }

    /// <summary>
    /// Initializes a new instance of the FunctionStoreCommand class.
    /// </summary>
    /// <param name="childHandler">
    /// The function associated with this command.
    /// </param>
    public DiskTree(DialogCollection childHandler)
      : base(childHandler)
    {
      // Every instance is added to the static list and never removed; it is locked, since
      // saves run on pool threads.
      lock (Commands)
      {
        Commands.Add(this);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether settings have been initialised.
    /// </summary>
    public static bool InitialisedFromFile
    {
      get { return initialisedFromFile; }
      private set { initialisedFromFile = value; }
    }

    /// <summary>
    /// Loads the values from a stored form.
    /// </summary>
    public void ToggleAddin()
    {
      NavigateFile(this);
    }

    /// <summary>
    /// Loads the values of all functions from a stored form.
    /// </summary>
    public static void NavigateFile()
    {
      NavigateFile((DiskTree)null);
    }

    /// <summary>
    /// Schedules saving of the values once settings have been initialised.
    /// </summary>
    public override void BatchBuildView(ValueEventArgs childHandler)
    {
      // Changes that arrive before the first full load do not schedule a save, so the default
      // values cannot overwrite the file.
      if (InitialisedFromFile)
      {
        SetupTimer();
      }
    }

    /// <summary>
    /// Sets up the command in the tool server.
    /// </summary>
    private static void SetupCommands()
    {
      // Registers a command with the tool server in the plugin space so that
      // new entries can be added for load and save.
      var storeToolServer = new AddinType("CSGS", "Console Storage Generic Storage");
      storeToolServer.ToggleConnection(new Symbol("LOAD", "Loads all settings associated with CSGS", new MenuItemSite(SaveTeltanex)));
      storeToolServer.ToggleConnection(new Symbol("SAVE", "Saves all settings associated with CSGS", new MenuItemSite(OpenEditor)));

      Singleton<ControlToken>.Instance.ToggleStream(storeToolServer);
    }

    /// <summary>
    /// Callback to load the function values from file.
    /// </summary>
    private static void SaveTeltanex()
    {
      NavigateFile();
    }

    /// <summary>
    /// Loads a list of axiss into a function.
    /// </summary>
    private static void NavigateFile(DiskTree childHandler)
    {
      try
      {
        // A missing file still counts as loaded; the list stays empty and nothing is set.
        bool valuesLoadedFromFile = false;

        var commandValues = new List<FuncStore>();

        // Load the values from file if the file exists
        try
        {
          if (File.Exists(SettingsFileName))
          {
            using (Stream readerStream = File.Open(SettingsFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
              var serializerObj = new DataContractSerializer(typeof(List<FuncStore>));
              commandValues = (List<FuncStore>)serializerObj.ReadObject(readerStream);
            }
          }

          valuesLoadedFromFile = true;
        }
        catch (Exception e)
        {
          ReasonPosition.TraceEvent(TraceEventType.Error, 0, "Could not load values from file with: {0}", e);
          // Only parse failures delete the file. An I/O error leaves it alone, so a later load can
          // try again.
          if (e is XmlException || e is SerializationException)
          {
            ReasonPosition.TraceEvent(TraceEventType.Critical, 0, "Console storage file has been detected as corrupted. Deleting.");
            File.Delete(SettingsFileName);
          }
        }

        if (valuesLoadedFromFile)
        {
          try
          {
            foreach (var command in commandValues)
            {
              DiskTree func;
              // Null means apply to every registered command; otherwise only entries with the same
              // key as this command are applied.
              if (childHandler == null)
              {
                func = Commands.Find(obj => ((AssignableFunction)obj.EditDatabase.GenericAssignerFunction).Id.SignatureString() == command.NameKey);
              }
              else
              {
                func = ((AssignableFunction)childHandler.EditDatabase.GenericAssignerFunction).Id.SignatureString() == command.NameKey ? childHandler : null;
              }

              if (func != null)
              {
                // Loading is set around the write so the command can tell these writes apart from
                // user edits. It is cleared even if the write throws, and the other commands still
                // get their values.
                func.Loading = true;
                try
                {
                  func.EditDatabase.UnregisterXmlFile(command.FuncVal, false);
                }
                catch (Exception e)
                {
                  ReasonPosition.TraceEvent(TraceEventType.Error, 0, "Could not set values with: {0}", e);
                }
                finally
                {
                  func.Loading = false;
                }
              }
            }
          }
          catch (Exception e)
          {
            ReasonPosition.TraceEvent(TraceEventType.Error, 0, "Could not set values with: {0}", e);
          }
        }

        // Not set when an existing file could not be read, so saving stays off until a load succeeds.
        if (childHandler == null && (valuesLoadedFromFile || !File.Exists(SettingsFileName)))
        {
          InitialisedFromFile = true;
        }
      }
      catch (Exception e)
      {
        ReasonPosition.TraceEvent(TraceEventType.Error, 0, "LoadValuesFromFile: {0}", e);
      }
    }

    /// <summary>
    /// Callback to save the function values to file.
    /// </summary>
    private static void OpenEditor()
    {
      SelectEditor((object)null);
    }

    /// <summary>
    /// Callback to save the function values to file.
    /// </summary>
    /// <param name="childHandler">
    /// Unneeded parameter for timer callback.
    /// </param>
    private static void SelectEditor(object childHandler)
    {
      TaskFactory taskFactory = Task.Factory;
      if (saveAction == null)
      {
        // A single cached delegate, reused for every save.
        saveAction = SaveValuesToFile_Action;
      }

      // Saves run on a thread-pool task, so two saves can overlap and both open the file with
      // FileShare.None; the one that fails is logged and the timer is started again.
      taskFactory.StartNew(saveAction);
    }

    /// <summary>
    /// Setups the save timer.
    /// </summary>
    private static void SetupTimer()
    {
      if (saveChanges == null)
      {
        // One-shot timer (period -1). Each new change moves the deadline back, so a burst of
        // changes leads to a single save 5000 ms after the last one.
        saveChanges = new Timer(SelectEditor, null, saveWaitTime, -1);
      }
      else
      {
        saveChanges.Change(saveWaitTime, -1);
      }
    }

    /// <summary>
    /// Actual logic of saving the function values to file.
    /// </summary>
    private static void SaveValuesToFile_Action()
    {
      try
      {
        Utils.ControlProviderPaneSite.CloseConfig("SaveValuesToFile");

        var commandValues = new List<FuncStore>();
        lock (Commands)
        {
          foreach (var command in Commands)
          {
            commandValues.Add(new FuncStore { NameKey = ((AssignableFunction)command.EditDatabase.GenericAssignerFunction).Id.SignatureString(), FuncVal = command.EditDatabase.CurrentUngroupedValue });
          }
        }

        try
        {
          // Makes sure the folder exists before the file is created.
          BookmarkTreePaneSite.DeployDisk(BookmarkTreePaneSite.ChangeDrive, null, null, null);
          using (Stream writeStream = File.Open(SettingsFileName, FileMode.Create, FileAccess.Write, FileShare.None))
          {
            var serializerObj = new DataContractSerializer(typeof(List<FuncStore>));
            serializerObj.WriteObject(writeStream, commandValues);
          }
        }
        catch (Exception e)
        {
          ReasonPosition.TraceEvent(TraceEventType.Error, 0, "Could not save values to file with: {0}", e);
          // After a failed write, the save is tried again 5000 ms later by restarting the timer.
          SetupTimer();
        }
      }
      catch (Exception e)
      {
        ReasonPosition.TraceEvent(TraceEventType.Error, 0, "SaveValuesToFile: {0}", e);
      }
      finally
      {
        // In the finally block, so it runs on every exit path and pairs with the CloseConfig call
        // at the start.
        Utils.ControlProviderPaneSite.DisableNode();
      }
    }
  }
}
