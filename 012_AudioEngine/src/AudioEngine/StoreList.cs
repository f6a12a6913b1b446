/*
 * Holds the settings of an effect labelled Tape Echo: an in-state flag, the inherited route field
 * propStoreSet and eight floats. Each setter stores its value under the uriCache lock and forwards
 * it through CloseTeltanex or OrderTextFile with a fixed key. IncreaseSelection writes the full
 * state as one block, and InsertDeployment reports it by label. Unlike BookmarkManager and
 * OptionsContext, it does not implement OutlineContext.
 */
namespace AudioEngine
{
  public class StoreList : DeviceAttribute, ToolboxDesigner
  {
    private bool cancelCount;

    public StoreList (XmlFileFactory queryID, int activeFont) : base (queryID, activeFont, 5106, 11392)
    {
      QuoteServer();
    }

    /// <summary>
    /// Only the output gain, keywordsCount, starts at 1.0; every other float starts at 0.0.
    /// </summary>
    public override void QuoteServer ()
    {
        propStoreSet = 0;

      cancelCount = false;
      firstKeywords = 0.0f;
      wrapper = 0.0f;
      parentKeywords = 0.0f;
      activeNames = 0.0f;
      filterID = 0.0f;
      versionCollection = 0.0f;
      urlEnabled = 0.0f;
      keywordsCount = 1.0f;
    }

    /// <summary>
    /// These are declared below QuoteServer, which does not matter because none has an initializer
    /// and QuoteServer, called from the constructor, assigns each one.
    /// </summary>
    private float firstKeywords;
    private float wrapper;
    private float parentKeywords;
    private float activeNames;
    private float filterID;
    private float versionCollection;
    private float urlEnabled;
    private float keywordsCount;

    public override void IncreaseSelection ()
    {
      // The write order fixes the layout: header, used flag, in-state, route, then the eight
      // floats from delay to output gain.
      lock (uriCache) {
        PageProvider writer = PageProvider.ReplaceDeployment(5100, 8192);
            writer.ExtractPackage ( ExtractTeltanex);
            writer.DeployAspect ( pathCache);
            writer.DeployAspect ( cancelCount);
            writer.ExtractPackage ( propStoreSet);

        writer.SearchMenu ( firstKeywords);
        writer.SearchMenu ( wrapper);
        writer.SearchMenu ( parentKeywords);
        writer.SearchMenu ( activeNames);
        writer.SearchMenu ( filterID);
        writer.SearchMenu ( versionCollection);
        writer.SearchMenu ( urlEnabled);
        writer.SearchMenu ( keywordsCount);
            writer.CloseEmulator();
        sessionCache.QuoteDeployment (writer, false);
      }
    }

    public bool ListNetwork
    {
      set
      {
        lock (uriCache) {
            cancelCount = value;
            OrderTextFile ( 5104, cancelCount);
        }
      }
    }

    public float DisableDatabase
    {
      set
      {
        lock (uriCache) {
          firstKeywords = value;
          CloseTeltanex ( 5108, firstKeywords);
        }
      }
    }

    public float UpdatePage
    {
      set
      {
        lock (uriCache) {
          wrapper = value;
          CloseTeltanex ( 5110, wrapper);
        }
      }
    }

    public float DeployForm
    {
      set
      {
        lock (uriCache) {
          parentKeywords = value;
          CloseTeltanex ( 5112, parentKeywords);
        }
      }
    }

    public float JoinComponent
    {
      set
      {
        lock (uriCache) {
          activeNames = value;
          CloseTeltanex ( 5114, activeNames);
        }
      }
    }

    public float RegisterMenu
    {
      set
      {
        lock (uriCache) {
          filterID = value;
          CloseTeltanex ( 5116, filterID);
        }
      }
    }

    public float AllocateFile
    {
      set
      {
        lock (uriCache) {
          versionCollection = value;
          CloseTeltanex ( 5118, versionCollection);
        }
      }
    }

    public float ChangeNetwork
    {
      set
      {
        lock (uriCache) {
          urlEnabled = value;
          CloseTeltanex ( 5120, urlEnabled);
        }
      }
    }

    public float SelectVector
    {
      set
      {
        lock (uriCache) {
          keywordsCount = value;
          CloseTeltanex ( 5122, keywordsCount);
        }
      }
    }

    /// <summary>
    /// Each report key is one above its setter's key, for example 5104 and 5105, and the route key
    /// 5107 is one above the 5106 passed to the base. The first false result skips all later
    /// reports.
    /// </summary>
    public override bool InsertDeployment ()
    {
      bool result = OpenPackage ( 5103, "Tape Echo used", pathCache);
            result = result && OpenPackage ( 5105, "Tape Echo in state", cancelCount);
            result = result && CopyPath ( 5107, "Tape Echo input route", propStoreSet);

      result = result && GenerateMethod ( 5109, "Tape Echo delay", firstKeywords);
      result = result && GenerateMethod ( 5111, "Tape Echo repeats", wrapper);
      result = result && GenerateMethod ( 5113, "Tape Echo bass", parentKeywords);
      result = result && GenerateMethod ( 5115, "Tape Echo treble", activeNames);
      result = result && GenerateMethod ( 5117, "Tape Echo mix", filterID);
      result = result && GenerateMethod ( 5119, "Tape Echo wow and flutter", versionCollection);
      result = result && GenerateMethod ( 5121, "Tape Echo drive", urlEnabled);
      return result && GenerateMethod ( 5123, "Tape Echo output gain", keywordsCount);
    }
  }
}
