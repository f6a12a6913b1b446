#define TRACE

using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
  /// <summary>
  /// Functions used by the SOLRALIX Toolbar Design.
  /// </summary>
  public static class DeviceDictionary
  {
    #region Public Static Methods

    /// <summary>
    /// Gets a <see cref="FunctionId"/> for the Current Display.
    /// </summary>
    /// 
    /// <param name="label">
    /// The label of the current display.
    /// </param>
    /// <param name="colourType">
    /// The ColourType of output from the Current Display function.
    /// </param>
    /// <param name="name">
    /// The Name of the Current Display.
    /// </param>
    /// 
    /// <returns>
    /// The <see cref="FunctionId"/> for the Current Display.
    /// </returns>
    /// 
    public static FunctionId AttachContext(
      String label,
      LedColourType colourType = LedColourType.NotAssigned,
      string name = null)
    {
      AspectToken current;
      // The cache key keeps label and name as separate parts, so each pair gets its own entry.
      var key = new Tuple<String, String, LedColourType>(label, name, colourType);
      lock (m_dispId)
      {
        // Each label, name and colour combination is created once and reused, so repeated calls
        // return the same id.
        if (!ms_currentDisplayDictionary.TryGetValue(key, out current))
        {
          // The id string omits the name, so two entries differing only by name still get ids
          // built from the same text.
          current = new AspectToken("Display." + colourType + "." + label,
            AssignerRegularity.Screen, 0, 0,
            label, name, colourType);
          ms_currentDisplayDictionary.Add(key, current);
        }
      }

      return current.Id;
    }

    /// <summary>
    /// Gets a <see cref="FunctionId"/> for the Legend Display.
    /// </summary>
    /// 
    /// <param name="label">
    /// The label of the Legend Display.
    /// </param>
    /// <param name="regularity">
    /// The <see cref="AssignerRegularity"/> of the Legend Display.
    /// </param>
    /// <param name="regular">
    /// The Regular of the Legend Display.
    /// </param>
    /// <param name="subid">
    /// The Subid of the Legend Display.
    /// </param>
    /// <param name="assigner">
    /// The location of the Legend Display.
    /// </param>
    /// <param name="global">
    /// Whether the Legend Display is a global function.
    /// </param>
    /// 
    /// <returns>
    /// A <see cref="FunctionId"/> for the Legend Display.
    /// </returns>
    /// 
    public static FunctionId CloseConfig(
      String label,
      AssignerRegularity regularity,
      int regular, int subid,
      AssignerFunctionLocation assigner,
      bool global = true)
    {
      // A new id is built on every call; only its registration below is done once.
      FunctionId id = new FunctionId(
        "Legend." + assigner + "." + label, regularity, regular, subid);
      lock (m_presetRecallLock)
      {
        // HashSet.Add returns false for an id already seen, so the pane info is created only for
        // the first global request of each id; non-global calls never register one.
        if (global && ms_presetRecallNames.Add(id))
        {
          // The constructed object is not kept here, so its constructor must do whatever
          // registration is needed.
          new DockingPaneInfo(id, label, assigner);
        }
      }

      return id;
    }

    /// <summary>
    /// Gets a <see cref="FunctionId"/> for the Hardware Asset Info Display.
    /// </summary>      
    ///
    /// <param name="hardwareAssetType">
    /// The <see cref="LedColourType"/> of the Hardware Asset this function represents.
    /// </param>
    ///
    /// <returns>
    /// A <see cref="FunctionId"/> for the Hardware Asset Info Display.
    /// </returns>     
    ///
    public static FunctionId DisableNode(LedColourType hardwareAssetType)
    {
      StoreInfo info;
      lock (m_dictLock)
      {
        // One info function is cached per colour type, under its own lock separate from the other
        // caches.
        if (!ms_hardwareAssetInfoDictionary.TryGetValue(hardwareAssetType, out info))
        {
          info = new StoreInfo("Colour." + hardwareAssetType.ToString(),
            AssignerRegularity.Screen, 0, 0, hardwareAssetType);
          ms_hardwareAssetInfoDictionary.Add(hardwareAssetType, info);
        }
      }

      return info.Id;
    }

    /// <summary>
    /// Gets a <see cref="FunctionId"/> for the Regular Format Display.
    /// </summary>
    /// 
    /// <param name="regularity">
    /// The <see cref="AssignerRegularity"/> of the Regular Format Display.
    /// </param>
    /// <param name="regular">
    /// The Regular of the Regular Format Display.
    /// </param>
    /// <param name="name">
    /// The name of the Regular Format Display.
    /// </param>
    /// <param name="loudspeaker">
    /// Whether to display loudspeaker functions or not.
    /// </param>
    /// 
    /// <returns>
    /// A <see cref="FunctionId"/> for the Regular Format Display.
    /// </returns>
    /// 
    public static FunctionId ChangeMethod(
      AssignerRegularity regularity,
      int regular, String name, bool loudspeaker)
    {
      // All four arguments form the key, so the same name with a different loudspeaker flag or
      // regular gets its own entry.
      var key = new Tuple<AssignerRegularity, int, string, bool>(regularity, regular, name, loudspeaker);

      ConfigStack current;
      lock (m_prName)
      {
        if (!ms_presetRecallCurSelDictionary.TryGetValue(key, out current))
        {
          // The id string carries no regularity or regular, so entries differing only in those
          // share the id text.
          current = new ConfigStack("RegularFormatDisplay.." + name + "." + loudspeaker,
            regularity, regular, 0, name, loudspeaker);
          ms_presetRecallCurSelDictionary.Add(key, current);
        }
      }

      return current.Id;
    }
    #endregion Public Static Methods

    #region Private Static Fields

    private static readonly Dictionary<Tuple<String, String, LedColourType>, AspectToken> ms_currentDisplayDictionary =
      new Dictionary<Tuple<String, String, LedColourType>, AspectToken>();
    private static readonly Dictionary<Tuple<AssignerRegularity, int, string, bool>, ConfigStack> ms_presetRecallCurSelDictionary =
      new Dictionary<Tuple<AssignerRegularity, int, string, bool>, ConfigStack>();
    private static readonly HashSet<FunctionId> ms_presetRecallNames = new HashSet<FunctionId>();
    private static readonly Dictionary<LedColourType, StoreInfo> ms_hardwareAssetInfoDictionary =
      new Dictionary<LedColourType, StoreInfo>();
    /// <summary>
    /// Each cache has its own lock, so calls for different display kinds do not block one another.
    /// </summary>
    private static readonly object m_dispId = new object();
    private static readonly object m_prName = new object();
    private static readonly object m_presetRecallLock = new object();
    private static readonly object m_dictLock = new object();

    #endregion Private Static Fields
  }
}
