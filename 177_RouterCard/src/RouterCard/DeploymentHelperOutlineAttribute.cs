using System;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.RouterCard;
using PRIRORA.Severity;

namespace RouterCard
{
  /// <summary>
  /// Used to provide the important members of a rack hosting a router card.
  /// </summary>
  abstract class DeploymentHelperOutlineAttribute : IHostsRouterCard
  {
    /// <summary>
    /// Get the <see cref="Card041"/> instance.
    /// </summary>
    public abstract Card041 RouterCard { get; }

    /// <summary>
    /// Initialize a new instance of the <see cref="DeploymentHelperOutlineAttribute"/> class.
    /// </summary>
    protected DeploymentHelperOutlineAttribute()
    {
    }

    /// <summary>
    /// Get the object that can read from and write into the server cards memory map.
    /// </summary>
    public ReaderWriter ReaderWriter
    {
      // Throws NotSupportedException; only RouterCard is meant to be used through this base.
      get { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Get an instance of the object providing the operational state.
    /// </summary>
    public IProvidesOperatingLevel OperatingLevel
    {
      // Throws NotSupportedException, like the other IHostsRouterCard members here.
      get { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Get the system wide trace object.
    /// </summary>
    public SeverityTraceSource Trace
    {
      // Throws NotSupportedException; callers needing a trace must get it some other way.
      get { throw new NotSupportedException(); }
    }
  }
}
