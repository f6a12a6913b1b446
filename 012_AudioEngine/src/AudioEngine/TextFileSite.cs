/*
 * Holds the settings of a reverb unit, labelled "degen reverb" in AddView, as typed fields
 * mirrored to the outside. The constructor runs DisposeSymbol to set defaults, and each write-only
 * property then stores a value and forwards it under the categoryID lock. HideNetwork writes all
 * stored fields into one record in a fixed order. AddView passes each stored value with its label
 * and returns true only while every call succeeds.
 */
using System;
using PRIRORA;
using System.Linq;
using System.Xml.XPath;

namespace AudioEngine
{
  /// <summary>
  /// Represents a Degen style reverb unit.
  /// </summary>
  public sealed class TextFileSite : NodeService, MenuItemAttribute, LineTable
  {
    #region Field variables
    /// <summary>
    /// The on/off flag labelled inState in AddView and sent by FindToolbar.
    /// </summary>
    private Boolean containerCollection;
    /// <summary>
    /// The format read group, format write group and format index, in the order AddView labels
    /// them.
    /// </summary>
    private UInt32 nextUserData, rootLock, nodeHandle;
    private Single windowToken;
    private Int32 cancelInstance;
    /// <summary>
    /// The room size, damping, texture, amount, hpf freq and lpf freq parameters, in the order
    /// AddView reports them.
    /// </summary>
    private Single childManager, sessionID, uriInstance, queryHeader, valuesMap, outputMap;
    #endregion Field variables
    #region Interface
    #region Constructors
    /// <summary>
    /// Initialises a new Degen style reverb instance from XML.
    /// </summary>
    /// <param name="urlList">The XML Degen style reverb descriptor
    /// from which to initialise.</param>
    /// <param name="cancelInitialized">A unique identification number for the new
    /// Degen style reverb.</param>
    public TextFileSite(BuilderOptions urlList, int cancelInitialized) : base(urlList, cancelInitialized, 4606, MemoryCollection.fontCollection) {
      // Running DisposeSymbol here gives every field its default before any setter or HideNetwork
      // call.
      DisposeSymbol();
    }
    #endregion Constructors
    /// <summary>
    /// Restore the default state. Useful for initialisation and for
    /// eliminating state persistence between tests.
    /// </summary>
    public override void DisposeSymbol() {
      // The input route resets to MemoryCollection.cancelInitialized, and AddView reports it as
      // "degen reverb input route".
      userDataInitialized = MemoryCollection.cancelInitialized;
      containerCollection = false;
      // The read and write groups both reset to SaveDialog cast to UInt32, while the format index
      // goes to 0.
      nextUserData = rootLock = (UInt32)SaveDialog;
      nodeHandle = 0;
      windowToken = 0;
      cancelInstance = 0;
      childManager = 0;
      sessionID = 0;
      uriInstance = 0;
      queryHeader = 0;
      // The hpf and lpf frequencies default to 0.5, unlike the other Single parameters, which
      // start at 0.
      valuesMap = 0.5F;
      outputMap = 0.5F;
    }
    public override void HideNetwork(BuilderOptions urlList) {
      lock (categoryID) {
        // The lock covers every write, so no setter can interleave. The order of writes is the
        // record layout, and the second argument is 32 * 4 = 128.
        ConfigQueue editorConv = ConfigQueue.UnregisterEditor(4600, 32 * sizeof(Int32));
        editorConv.DisconnectDialog(SaveDialog);
        editorConv.QuoteOptions(userDataID);
        editorConv.QuoteOptions(containerCollection);
        editorConv.DisconnectDialog(userDataInitialized);
        editorConv.RebuildImage(nextUserData);
        editorConv.RebuildImage(rootLock);
        editorConv.RebuildImage(nodeHandle);
        editorConv.CheckMenuItem(windowToken);
        // The pre delay is written as an integer through DisconnectDialog between Single writes,
        // so its slot differs in type from its neighbours.
        editorConv.DisconnectDialog(cancelInstance);
        editorConv.CheckMenuItem(childManager);
        editorConv.CheckMenuItem(sessionID);
        editorConv.CheckMenuItem(uriInstance);
        editorConv.CheckMenuItem(queryHeader);
        editorConv.CheckMenuItem(valuesMap);
        editorConv.CheckMenuItem(outputMap);
        urlList.DeleteToolbox(editorConv, false);
      }
    }
    /// <summary>
    /// Setters take no range check: each value is stored as given and forwarded with its tag, and
    /// stored state is read back only through HideNetwork and AddView.
    /// </summary>
    public Boolean FindToolbar {
      set {
        lock(categoryID) {
          containerCollection = value;
          DisposeToolbar(4604, containerCollection);
        }
      }
    }
    public UInt32 ReduceControl {
      set {
        lock(categoryID) {
          nextUserData = value;
          DisableCommand(4608, nextUserData);
        }
      }
    }
    public UInt32 IncreaseTreeNode {
      set {
        lock(categoryID) {
          rootLock = value;
          DisableCommand(4610, rootLock);
        }
      }
    }
    public UInt32 ResolveControl {
      set {
        lock(categoryID) {
          nodeHandle = value;
          DisableCommand(4628, nodeHandle);
        }
      }
    }
    public Single GenerateOutline {
      set {
        lock(categoryID) {
          windowToken = value;
          ReplaceRegistry(4612, windowToken);
        }
      }
    }
    /// <summary>
    /// The pre delay is an Int32 and goes out through OrderDisk rather than ReplaceRegistry.
    /// </summary>
    public Int32 DisposePath {
      set {
        lock(categoryID) {
          cancelInstance = value;
          OrderDisk(4614, cancelInstance);
        }
      }
    }
    public Single IncreaseForm {
      set {
        lock(categoryID) {
          childManager = value;
          ReplaceRegistry(4616, childManager);
        }
      }
    }
    public Single OrderView {
      set {
        lock(categoryID) {
          sessionID = value;
          ReplaceRegistry(4618, sessionID);
        }
      }
    }
    public Single OrderBookmark {
      set {
        lock(categoryID) {
          uriInstance = value;
          ReplaceRegistry(4620, uriInstance);
        }
      }
    }
    public Single QuoteContext {
      set {
        lock(categoryID) {
          queryHeader = value;
          ReplaceRegistry(4622, queryHeader);
        }
      }
    }
    public Single SearchOptions {
      set {
        lock(categoryID) {
          valuesMap = value;
          ReplaceRegistry(4624, valuesMap);
        }
      }
    }
    public Single GenerateAspect {
      set {
        lock(categoryID) {
          outputMap = value;
          ReplaceRegistry(4626, outputMap);
        }
      }
    }
    /// <summary>
    /// The chain stops at the first false result; each label's tag is one above the tag its setter
    /// sends, for example 4612 for mix in GenerateOutline and 4613 here.
    /// </summary>
    public override Boolean AddView(EditorConverter urlList) {
      Boolean ret = DisableAddin(urlList, 4605, "degen reverb inState", containerCollection);
      ret = ret && CopyFunction(urlList, 4607, "degen reverb input route", userDataInitialized);
      ret = ret && QuoteAspect(urlList, 4609, "degen reverb format read group", nextUserData);
      ret = ret && QuoteAspect(urlList, 4611, "degen reverb format write group", rootLock);
      ret = ret && QuoteAspect(urlList, 4629, "degen reverb format index", nodeHandle);
      ret = ret && QuoteStub(urlList, 4613, "degen reverb mix", windowToken);
      ret = ret && CopyFunction(urlList, 4615, "degen reverb pre delay", cancelInstance);
      ret = ret && QuoteStub(urlList, 4617, "degen reverb room size", childManager);
      ret = ret && QuoteStub(urlList, 4619, "degen reverb damping", sessionID);
      ret = ret && QuoteStub(urlList, 4621, "degen reverb texture", uriInstance);
      ret = ret && QuoteStub(urlList, 4623, "degen reverb amount", queryHeader);
      ret = ret && QuoteStub(urlList, 4625, "degen reverb hpf freq", valuesMap);
      return ret && QuoteStub(urlList, 4627, "degen reverb lpf freq", outputMap);
    }
    #endregion Interface
  }
}
