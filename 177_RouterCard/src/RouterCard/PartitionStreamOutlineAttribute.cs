using PRIRORA.IODevice;
using PRIRORA.SolraLor;

namespace RouterCard
{
  using Flag = PRIRORA.SolraLor.Signals;

  /// <summary>
  /// Creating building the DeviceIO with MADI transport.
  /// </summary>
  sealed class PartitionStreamOutlineAttribute : PathHelperOutlineAttribute
  {
    public PartitionStreamOutlineAttribute(IEnvironment environment)
      : base(environment)
    {
    }

    /// <summary>
    /// Get the signal flags used for the DeviceIO and its streams
    /// </summary>
    public override Signals DisposePaneAndReplacePage 
    {
      // This builder marks its DeviceIO and streams as outputs.
      get { return Flag.IsOut; }
    }

    public override ushort AttachMethodAndReplacePage 
    {
      get { return 1; }
    }

    /// <summary>
    /// Get the necessary value for SummingCount
    /// </summary>
    public override uint firstWrapperAnduserDataMap 
    {
      // The maximum value is passed on unchanged as SummingCount.
      get { return uint.MaxValue; }
    }


    /// <summary>
    /// Get the number of cards for a configuration
    /// </summary>
    /// <param name="ioStyle">The I/O style</param>
    /// <returns>The number of cards</returns>
    protected override int RebuildMenuAndReplacePage(PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle)
    {
      // Always one card, whatever the I/O style.
      return 1;
    }
  }
}
