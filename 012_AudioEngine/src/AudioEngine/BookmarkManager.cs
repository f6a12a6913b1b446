/*
 * Holds the settings of a two-input processor labelled LMC, with a main and a sidechain route, and
 * forwards each change with a fixed key. Each setter and route update takes the uriCache lock,
 * stores the value in a field and passes it on, so the fields hold the last value sent.
 * IncreaseSelection writes the whole state as one block, and InsertDeployment reports it by label.
 * reasonID decides what slot 1 carries: DeleteTemplate picks the main route while it is false and
 * the sidechain route while it is true, and ExitSymbol resends that choice.
 */
namespace AudioEngine
{
  public sealed class BookmarkManager : RegistryEventArgs, ToolboxDesigner, OutlineContext
  {
    private readonly int cancelList;
    private readonly int urlAvailable;
    private readonly int rootWindow;
    private int windowHandle;
    private int containerSet;
    private uint filterDisposed;
    private uint wrapperEnabled;
    private bool cancelCount;
    private bool namePosition;
    private float linePosition;
    private float nodePosition;
    private float filterID;
    private bool reasonID;
    public BookmarkManager (XmlFileFactory queryID, int activeFont) : base (queryID, activeFont)
    {
      cancelList = 3110;
      urlAvailable = 8944;
      rootWindow = 9024;
      QuoteServer();
    }

    /// <summary>
    /// Only resets fields and makes no keyed call, so nothing is forwarded until a setter or
    /// IncreaseSelection runs. Amount starts at 0.0, make up and mix at 1.0.
    /// </summary>
    public override void QuoteServer ()
    {
      windowHandle = 0;
      containerSet = 0;
      // Both groups start at ExtractTeltanex.
      filterDisposed = (uint)ExtractTeltanex;
      wrapperEnabled = (uint)ExtractTeltanex;
      cancelCount = false;
      namePosition = false;
      linePosition = 0.0f;
      nodePosition = 1.0f;
      filterID = 1.0f;
      reasonID = false;
    }

    public override int DisconnectDomain
    {
      get
      {
        return 2;
      }
    }

    public override int EditAssembly
    {
      get
      {
        return 2;
      }
    }

      public override void IncreaseSelection()
    {
      // Building the block under the lock stops setters from changing a field between writes. The
      // write order fixes the layout: header, used flag, both groups, both routes, two flags,
      // three floats; reasonID is not written, only the route it selects.
      lock (uriCache) {
            PageProvider writer = PageProvider.ReplaceDeployment(3100, 8192);

            writer.ExtractPackage (ExtractTeltanex);
            writer.DeployAspect (pathCache);

            writer.ResolveFile (filterDisposed);
            writer.ResolveFile (wrapperEnabled);

            writer.ExtractPackage (windowHandle);
            writer.ExtractPackage (DeleteTemplate());

            writer.DeployAspect (cancelCount);
            writer.DeployAspect (namePosition);

            writer.SearchMenu (linePosition);
            writer.SearchMenu (nodePosition);
            writer.SearchMenu (filterID);
            writer.CloseEmulator();

        sessionCache.QuoteDeployment (writer, false);
      }
    }

    public override void UpdateOutline (int queryID, int activeFont)
    {
      // Only indices 0 and 1 do anything. ExitSymbol takes the same lock again on this thread,
      // which works because Monitor locks are re-entrant.
      lock (uriCache) {
        if (queryID == 0) {
          windowHandle = activeFont;
          // Input 0 always goes out on slot 0; while reasonID is false slot 1 follows it too, so
          // ExitSymbol resends it.
          IncreaseNetwork ( cancelList, 0, windowHandle);

          if (!reasonID) {
            ExitSymbol();
          }
        } else if (queryID == 1) {
          // A new sidechain route is forwarded only while reasonID is true; otherwise it is held
          // until OpenNetwork switches to it.
          containerSet = activeFont;

          if (reasonID) {
            ExitSymbol();
          }
        }
      }
    }

    public override int FreeConfig (int queryID)
    {
      int route = 0;

      lock (uriCache) {
        if (queryID == 0) {
          route = windowHandle;
        } else if (queryID == 1) {
          route = containerSet;
        }
      }
      return route;
    }

    public override int SavePartition (int queryID)
    {
      // Index 0 uses urlAvailable and every other index uses rootWindow; with ExtractTeltanex 2,
      // index 0 gives 8946 and index 5 gives 9026.
      int address = queryID == 0 ? urlAvailable : rootWindow;
      return address + ExtractTeltanex;
    }

    private int DeleteTemplate ()
    {
      if (!reasonID) {
        return windowHandle;
      } else {
        return containerSet;
      }
    }

    private void ExitSymbol ()
    {
      lock (uriCache) {
        IncreaseNetwork ( cancelList, 1, DeleteTemplate());
      }
    }

    public bool ListNetwork
    {
        set
        {
            lock (uriCache) {
                cancelCount = value;
            OrderTextFile ( 3108, cancelCount);
            }
        }
    }

    public uint ChangeCondition
    {
      set
      {
        lock (uriCache) {
          filterDisposed = value;
          ProcessProcess ( 3104, filterDisposed);
        }
      }
    }

    public uint UpdateMethod
    {
      set
      {
        lock (uriCache) {
          wrapperEnabled = value;
          ProcessProcess ( 3106, wrapperEnabled);
        }
      }
    }

    public bool TestPlugin
    {
      set
      {
        lock (uriCache) {
          namePosition = value;
          OrderTextFile ( 3118, namePosition);
        }
      }
    }

    public float RebuildTextFile
    {
      set
      {
        lock (uriCache) {
          linePosition = value;
          CloseTeltanex ( 3114, linePosition);
        }
      }
    }

    public float FreePage
    {
      set
      {
        lock (uriCache) {
          nodePosition = value;
          CloseTeltanex ( 3116, nodePosition);
        }
      }
    }

    public float RegisterMenu
    {
        set
        {
            lock (uriCache) {
                filterID = value;
            CloseTeltanex ( 3112, filterID);
            }
        }
    }

    public bool OpenNetwork
    {
      set
      {
        lock (uriCache) {
          // Must be stored before ExitSymbol runs, because ExitSymbol reads it through
          // DeleteTemplate to choose the route it resends.
          reasonID = value;
          ExitSymbol();
        }
      }
    }

    public override bool InsertDeployment ()
    {
      // Each report key is one above the key its setter sends, for example 3108 and 3109. A call
      // runs only while every earlier one returned true.
      bool result = OpenPackage ( 3103, "LMC used", pathCache);
      result = result && EditComponent ( 3105, "LMC read group", filterDisposed);
      result = result && EditComponent ( 3107, "LMC write group", wrapperEnabled);

      // Both routes share key 3111 and differ only in their two index arguments.
      result = result && SaveImage ( 3111, "LMC main input route", 0, 0, windowHandle);
      result = result && SaveImage ( 3111, "LMC sidechain input route", 1, 1, DeleteTemplate());

      result = result && OpenPackage ( 3109, "LMC inState", cancelCount);
      result = result && OpenPackage ( 3119, "LMC EQ In", namePosition);

      result = result && GenerateMethod ( 3115, "LMC amount", linePosition);
      result = result && GenerateMethod ( 3117, "LMC make up", nodePosition);
      return result && GenerateMethod ( 3113, "LMC mix", filterID);
    }
  }
}
