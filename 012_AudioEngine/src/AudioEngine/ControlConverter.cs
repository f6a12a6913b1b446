/*
 * Holds the settings of a single-input meter labelled FENLEDEX and forwards each change with a
 * fixed key. The base receives two XmlFileContext entries, numbered 12 and 13, both built from the
 * constructor's activeFont. Each setter stores its value under the uriCache lock and passes it to
 * the helper that matches its type. IncreaseSelection writes the whole state as one block, and
 * InsertDeployment reports it by label. Route queries ignore their index, since there is only one
 * route.
 */
using System.Collections.Generic;

namespace AudioEngine
{
  /// <summary>
  /// FENLEDEX meter settings with one routable input; the sample rate is the only double.
  /// </summary>
  public class ControlConverter : ProcessService, ToolboxDesigner, DialogInvoker
  {
    /// <summary>
    /// Default for reasonEnabled, which InsertDeployment labels as the sample rate; QuoteServer
    /// restores it on every reset.
    /// </summary>
    public const double activePropStore = 99999.0;

    private readonly int cancelList;
    private readonly int syncObjectDisposed;
    private int setEQBandParameters;
    private bool cancelCount;
    private double reasonEnabled;
    private int colorHandle;
    private int activeCancel;
    private int variableCache;
    private bool sessionToken;
    private float containerInstance;
    private float currentQuery;
    private float rootLine;

    public ControlConverter (XmlFileFactory queryID, int activeFont) : base (queryID, activeFont,
      new List<XmlFileContext> (2) { new XmlFileContext ( 12, activeFont), new XmlFileContext ( 13, activeFont) })
    {
      cancelList = 4106;
      // Base that SavePartition offsets by ExtractTeltanex.
      syncObjectDisposed = 9728;
      // QuoteServer is sealed, so this constructor call cannot reach a derived override that would
      // run before the derived constructor.
      QuoteServer();
    }

    public sealed override void QuoteServer ()
    {
          setEQBandParameters = 0;
          cancelCount = false;
          reasonEnabled = activePropStore;
          colorHandle = 0;
          activeCancel = 0;
          variableCache = 0;
          sessionToken = false;
          containerInstance = 1.0f;
          currentQuery = 1.0f;
          rootLine = 1.0f;
    }

      public override void IncreaseSelection ()
    {
      // The write order defines the block: header, used flag, route, in-state, the double sample
      // rate through SplitProject, three ints, the auto-calibration flag, then three floats.
      lock (uriCache) {
        PageProvider writer = PageProvider.ReplaceDeployment(4100, 8192);
            writer.ExtractPackage ( ExtractTeltanex);
            writer.DeployAspect ( pathCache);

            writer.ExtractPackage ( setEQBandParameters);
            writer.DeployAspect ( cancelCount);
            writer.SplitProject(reasonEnabled);

            writer.ExtractPackage ( colorHandle);
            writer.ExtractPackage ( activeCancel);
            writer.ExtractPackage ( variableCache);
            writer.DeployAspect ( sessionToken);

            writer.SearchMenu ( containerInstance);
            writer.SearchMenu ( currentQuery);
            writer.SearchMenu ( rootLine);
            writer.CloseEmulator();
        sessionCache.QuoteDeployment (writer, false);
      }
    }

    public override int EditAssembly
    {
      get
      {
        return 1;
      }
    }

    public override int DisconnectDomain
    {
      get
      {
        return 1;
      }
    }

    public override void UpdateOutline (int queryID, int activeFont)
    {
      lock (uriCache) {
              // queryID is ignored, so every input index updates the single route, and FreeConfig
              // returns this value for any index.
              setEQBandParameters = activeFont;
        IncreaseBitmap ( cancelList, setEQBandParameters);
      }
    }

    public override int FreeConfig (int queryID)
    {
        int route;
      lock (uriCache) {
              route = setEQBandParameters;
      }
        return route;
    }

    public override int SavePartition (int queryID)
    {
      // Gives the same result for every index; with ExtractTeltanex 3 it returns 9731.
      return syncObjectDisposed + ExtractTeltanex;
    }

    public bool ListNetwork
    {
        set
        {
            lock (uriCache) {
                cancelCount = value;
            OrderTextFile ( 4104, cancelCount);
            }
        }
    }

    /// <summary>
    /// Explicit interface implementation: the sample rate can only be set through a DialogInvoker
    /// reference, not through a ControlConverter variable.
    /// </summary>
    double DialogInvoker.AllocateMenu
    {
      set
      {
        lock (uriCache) {
          reasonEnabled = value;
          IncreaseControl ( 4118, reasonEnabled);
        }
      }
    }

    public int TestRegistry
    {
      set
      {
        lock (uriCache) {
          colorHandle = value;
          IncreaseBitmap ( 4108, colorHandle);
        }
      }
    }

    public int ClearXmlFile
    {
      set
      {
        lock (uriCache) {
          activeCancel = value;
          IncreaseBitmap ( 4110, activeCancel);
        }
      }
    }

    public int GenerateStore
    {
      set
      {
        lock (uriCache) {
          variableCache = value;
          IncreaseBitmap ( 4112, variableCache);
        }
      }
    }

    public bool GenerateOutline
    {
      set
      {
        lock (uriCache) {
          sessionToken = value;
          OrderTextFile ( 4114, sessionToken);
        }
      }
    }

    public float DisposeLine
    {
      set
      {
        lock (uriCache) {
          containerInstance = value;
          CloseTeltanex ( 4116, containerInstance);
        }
      }
    }

    public float SearchFunction
    {
      set
      {
        lock (uriCache) {
          currentQuery = value;
          CloseTeltanex ( 4120, currentQuery);
        }
      }
    }

    public float OrderComponent
    {
      set
      {
        lock (uriCache) {
          rootLine = value;
          CloseTeltanex ( 4122, rootLine);
        }
      }
    }

    public override bool InsertDeployment ()
    {
      // Starts at true so every check has the same && form; the first false skips all remaining
      // calls.
      bool result = true;

      result = result && OpenPackage ( 4103, "FENLEDEX Meter used", pathCache);

      // Ints are reported with CopyPath, bools with OpenPackage, the double with CleanAspect and
      // floats with GenerateMethod. Each report key is one above its setter's key, for example
      // 4108 and 4109.
      result = result && CopyPath ( 4107, "FENLEDEX Meter input route", setEQBandParameters);

      result = result && OpenPackage ( 4105, "FENLEDEX Meter inState", cancelCount);
      result = result && CleanAspect ( 4119, "FENLEDEX Meter sample rate", reasonEnabled);

      result = result && CopyPath ( 4109, "FENLEDEX Meter tWeight", colorHandle);
      result = result && CopyPath ( 4111, "FENLEDEX Meter fWeight", activeCancel);
      result = result && CopyPath ( 4113, "FENLEDEX Meter calibMode", variableCache);
      result = result && OpenPackage ( 4115, "FENLEDEX Meter autoCalib", sessionToken);

      result = result && GenerateMethod ( 4117, "FENLEDEX Meter autoCalibLevel", containerInstance);
      result = result && GenerateMethod ( 4121, "FENLEDEX Meter micSensitivity", currentQuery);
      result = result && GenerateMethod ( 4123, "FENLEDEX Meter sensitivityCalibGain", rootLine);

        return result;
    }
  }
}
