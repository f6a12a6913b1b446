/*
 * Holds the settings of a reverb labelled degen reverb, whose input route is the inherited field
 * propStoreSet, and forwards each change with a fixed key. Each setter stores its value under the
 * uriCache lock and calls the helper for its type: ProcessProcess for the three format values,
 * IncreaseBitmap for the int pre-delay, and CloseTeltanex for the floats. IncreaseSelection writes
 * the full state as one block, and InsertDeployment reports it by label.
 */
namespace AudioEngine
{
  public sealed class OptionsContext : DeviceAttribute, ToolboxDesigner, OutlineContext
  {
    private bool cancelCount;
    private uint filterDisposed;
    private uint wrapperEnabled;
    private uint reasonPosition;
    private float filterID;
    private int managerAvailable;
    private float firstTimer;
    private float queryHandle;
    private float pathSet;
    private float linePosition;
    private float pathHeader;
    private float urlCache;

    public OptionsContext (XmlFileFactory queryID, int activeFont) : base (queryID, activeFont, 4606, 11200)
    {
      QuoteServer();
    }

    /// <summary>
    /// Resets every setting to its default; the two format groups start at ExtractTeltanex and both
    /// filters start at 0.5.
    /// </summary>
    public override void QuoteServer ()
    {
        // The route field is inherited but is reset here together with this class's own fields.
        propStoreSet = 0;

      cancelCount = false;
      filterDisposed = (uint)ExtractTeltanex;
      wrapperEnabled = (uint)ExtractTeltanex;
      reasonPosition = 0;

      filterID = 0.0f;
      managerAvailable = 0;
      firstTimer = 0.0f;
      queryHandle = 0.0f;
      pathSet = 0.0f;
      linePosition = 0.0f;
      pathHeader = 0.5f;
      urlCache = 0.5f;
    }

    public override void IncreaseSelection ()
    {
      lock (uriCache) {
        // The write order fixes the layout: header, used flag, in-state, route, three format
        // values, mix, the int pre-delay, then six floats.
        PageProvider writer = PageProvider.ReplaceDeployment(4600, 8192);

            writer.ExtractPackage ( ExtractTeltanex);
            writer.DeployAspect ( pathCache);

        writer.DeployAspect ( cancelCount);
            writer.ExtractPackage ( propStoreSet);

        writer.ResolveFile ( filterDisposed);
        writer.ResolveFile ( wrapperEnabled);
        writer.ResolveFile ( reasonPosition);

        writer.SearchMenu ( filterID);
            writer.ExtractPackage ( managerAvailable);

        writer.SearchMenu ( firstTimer);
        writer.SearchMenu ( queryHandle);
        writer.SearchMenu ( pathSet);
        writer.SearchMenu ( linePosition);
        writer.SearchMenu ( pathHeader);
        writer.SearchMenu ( urlCache);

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
            OrderTextFile ( 4604, cancelCount);
            }
        }
        }

    public uint ChangeCondition
    {
      set
      {
        lock (uriCache) {
          filterDisposed = value;
          ProcessProcess ( 4608, filterDisposed);
        }
      }
    }

    public uint UpdateMethod
    {
      set
      {
        lock (uriCache) {
          wrapperEnabled = value;
          ProcessProcess ( 4610, wrapperEnabled);
        }
      }
    }

    public uint CloseImage
    {
      set
      {
        lock (uriCache) {
          reasonPosition = value;
          // Key 4628 comes after the float keys rather than beside the other format keys 4608 and
          // 4610; its report key is 4629.
          ProcessProcess ( 4628, reasonPosition);
        }
      }
    }

    public float RegisterMenu
    {
        set
        {
            lock (uriCache) {
                filterID = value;
            CloseTeltanex ( 4612, filterID);
            }
        }
    }

    public int SearchReference
    {
      set
      {
        lock (uriCache) {
          managerAvailable = value;
          IncreaseBitmap ( 4614, managerAvailable);
        }
      }
    }

    public float AddMenuItem
    {
      set
      {
        lock (uriCache) {
          firstTimer = value;
          CloseTeltanex ( 4616, firstTimer);
        }
      }
    }

    public float PrintConfig
    {
      set
      {
        lock (uriCache) {
          queryHandle = value;
          CloseTeltanex ( 4618, queryHandle);
        }
      }
    }

    public float AllocateStream
    {
      set
      {
        lock (uriCache) {
          pathSet = value;
          CloseTeltanex ( 4620, pathSet);
        }
      }
    }

    public float RebuildTextFile
    {
      set
      {
        lock (uriCache) {
          linePosition = value;
          CloseTeltanex ( 4622, linePosition);
        }
      }
    }

    public float ListClient
    {
      set
      {
        lock (uriCache) {
          pathHeader = value;
          CloseTeltanex ( 4624, pathHeader);
        }
      }
    }

    public float SearchDirectory
    {
      set
      {
        lock (uriCache) {
          urlCache = value;
          CloseTeltanex ( 4626, urlCache);
        }
      }
    }

    public override bool InsertDeployment ()
    {
      // Unlike BookmarkManager, ControlConverter and StoreList, this reports no used entry. Each
      // report key is one above its setter's key, and the route key 4607 is one above the 4606
      // passed to the base; the first false skips the rest.
      bool result = OpenPackage ( 4605, "degen reverb inState", cancelCount);
      result = result && CopyPath ( 4607, "degen reverb input route", propStoreSet);

      result = result && EditComponent ( 4609, "degen reverb format read group", filterDisposed);
      result = result && EditComponent ( 4611, "degen reverb format write group", wrapperEnabled);
      result = result && EditComponent ( 4629, "degen reverb format index", reasonPosition);

      result = result && GenerateMethod ( 4613, "degen reverb mix", filterID);
      // Pre-delay is an int, so it is reported with CopyPath like the route rather than with
      // GenerateMethod.
      result = result && CopyPath ( 4615, "degen reverb pre delay", managerAvailable);
      result = result && GenerateMethod ( 4617, "degen reverb room size", firstTimer);
      result = result && GenerateMethod ( 4619, "degen reverb damping", queryHandle);
      result = result && GenerateMethod ( 4621, "degen reverb texture", pathSet);
      result = result && GenerateMethod ( 4623, "degen reverb amount", linePosition);
      result = result && GenerateMethod ( 4625, "degen reverb hpf freq", pathHeader);

      return result && GenerateMethod ( 4627, "degen reverb lpf freq", urlCache);
    }
  }
}
