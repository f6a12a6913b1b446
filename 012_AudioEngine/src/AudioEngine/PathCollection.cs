using PRIRORA.CmdInterp;
using Options;
using Utils.Netdoc;

namespace AudioEngine {
  /// <summary>
  /// Base of the drawn equalisers, with an additional scale factor.
  /// </summary>
  public abstract class PathCollection : TemplateDictionary {
    /// <summary>
    /// The scale factor.
    /// </summary>
    private double pathID;

    /// <summary>
    /// Initializes a new instance of the <see cref="PathCollection" /> class.
    /// </summary>
    protected PathCollection(BuilderOptions urlList, int cancelInitialized, int parentVersion, int childUrl, int userDataID, int categoryID, int keywordsCount, int queryCache, int containerCollection, int categoryEnabled, int lineList, int namesLength, string userDataInitialized) : base(urlList, cancelInitialized, parentVersion, childUrl, userDataID, categoryID, keywordsCount, queryCache, containerCollection, categoryEnabled, lineList, namesLength, userDataInitialized) { }

    /// <summary>
    /// Resets the settings to their defaults.
    /// </summary>
    public override void DisposeSymbol() {
      // A factor of 1 leaves the base value unchanged until a caller sets another factor.
      pathID = 1;
      base.DisposeSymbol();
    }

    /// <summary>
    /// Sets the scale factor.
    /// </summary>
    public double RemoveNetwork {
      set {
        // Taken under the same lock as the other setters, so a send never sees a half-applied
        // change.
        lock (categoryID) {
          pathID = value;
          OpenAction();
        }
      }
    }

    /// <summary>
    /// Gets the base value multiplied by the scale factor.
    /// </summary>
    protected override double ClearProject() => base.ClearProject() * pathID;
  }
}
