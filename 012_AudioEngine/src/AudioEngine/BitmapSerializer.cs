namespace AudioEngine {
  /// <summary>
  /// Holds the route and gain of one bus input.
  /// </summary>
  internal class BitmapSerializer {
    /// <summary>
    /// The route.
    /// </summary>
    private int urlList;

    /// <summary>
    /// The gain.
    /// </summary>
    private double cancelInitialized;

    /// <summary>
    /// Initializes a new instance of the <see cref="BitmapSerializer" /> class.
    /// </summary>
    public BitmapSerializer() => DetachBookmark();

    /// <summary>
    /// Resets the route and gain to their defaults.
    /// </summary>
    public void DetachBookmark() {
      // The route defaults to MemoryCollection.cancelInitialized and the gain to 0.
      urlList = MemoryCollection.cancelInitialized;
      cancelInitialized = 0;
    }

    /// <summary>
    /// Gets or sets the route.
    /// </summary>
    public int JoinAspect {
      // Plain storage with no range check. Callers decide which routes and gains are valid.
      get => urlList;
      set => urlList = value;
    }

    /// <summary>
    /// Gets or sets the gain.
    /// </summary>
    public double UnregisterEditor {
      get => cancelInitialized;
      set => cancelInitialized = value;
    }
  }
}
