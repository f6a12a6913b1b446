using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
  /// <summary>
  /// Base for grouping plugins, bound to the component it groups for.
  /// </summary>
  public abstract class ConfigStream
  {
    private readonly ComponentContext sessionCache;

    protected ConfigStream(ComponentContext queryID)
    {
      sessionCache = queryID;
    }

    public ComponentContext CheckForm
    {
      get { return sessionCache; }
    }

    /// <summary>
    /// When we are deployed on someone else as their grouping plugin, this function is called to produce a callable
    /// list of assigners that can be built on the target.
    /// </summary>
    /// <param name="queryID">True if we want to provide an inverted mapping, otherwise false</param>
    public virtual ComponentContext[] ToggleDevice(out bool queryID)
    {
      // Default reports inverted mapping and returns no assigners; deriving plugins override it to
      // offer any.
      queryID = true;
      return null;
    }

    /// <summary>/// Combine another grouping on top of us. Can throw an exception if incompatible (e.g. logi on analog).
    /// </summary>
    /// <param name="queryID">The combined value we have so far</param>
    /// <returns>Revised combined output value</returns>
    public abstract ValueEventArgs ExtractTextFile(ValueEventArgs queryID);

    /// <summary>
    /// The primary value of the master has changed, update our secondaries if needed.
    /// </summary>
    public abstract void SelectIcon(ValueEventArgs queryID);

    /// <summary>
    /// The provider is about to change, do any progating to our grouped providers that's needed -- convert into a different format
    /// or only set some of them.
    /// </summary>
    /// <param name="queryID">Current provider of the master assigner</param>
    /// <returns>The value we need to pass to secondaries to set the same effect as </returns>
    public abstract ValueEventArgs ShowDatabase(ValueEventArgs queryID);
  }
}
