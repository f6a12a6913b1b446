using JetBrains.Annotations;

namespace PRIRORA.BulkIO.Diagnostics
{
  /// <summary>
  /// Helper structure for getting the indices of a <see cref="PrimaryMadiPortDriver"/> and it's parent.
  /// </summary>
  sealed class PluginResolver<T0, T1>
  {
    /// <summary>
    /// Constructs an instance of <see cref="PluginResolver{T0, T1}"/>.
    /// </summary>
    /// <param name="portRange">Port range that the driver is a member.</param>
    /// <param name="port">A driver of the port on the MADI port range.</param>
    public PluginResolver(T0 portRange, T1 port)
    {
      // Immutable pair used to format the addresses of ports that failed to be forced in
      // GroupProvider.
      _portRange = portRange;
      _port = port;
    }

    #region Member Variables

    private readonly T0 _portRange;

    private readonly T1 _port;

    /// <summary>
    /// Gets the port range in which the port is a member.
    /// </summary>
    /// <value>Port range of the port.</value>
    [UsedImplicitly]
    public T0 portRange => _portRange;

    /// <summary>
    /// Gets the driver of the port on the MADI port range.
    /// </summary>
    /// <value>Driver of the port on the MADI port range.</value>
    [UsedImplicitly]
    public T1 port => _port;

    #endregion
  }
}
