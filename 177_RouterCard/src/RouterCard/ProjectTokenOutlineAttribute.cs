using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;

namespace RouterCard
{
  using Flag = PRIRORA.SolraLor.Signals;

  /// <summary>
  /// Used to construct the DeviceIO for a RIO.
  /// </summary>
  sealed class ProjectTokenOutlineAttribute : PathHelperOutlineAttribute
  {
    public ProjectTokenOutlineAttribute(IEnvironment environment)
      : base(environment)
    {
    }

    /// <summary>
    /// Get the signal flags used for the DeviceIO and its streams
    /// </summary>
    public override Signals DisposePaneAndReplacePage
    {
      // This builder marks its DeviceIO and streams as inputs.
      get { return Flag.IsIn; }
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
      get { return uint.MaxValue; }
    }


    /// <summary>
    /// Get the number of cards for a configuration
    /// </summary>
    /// <param name="ioStyle">The I/O style</param>
    /// <returns>The number of cards</returns>
    protected override int RebuildMenuAndReplacePage(PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle)
    {
      // ScrollPage gives 6 cards and AttachPage 5; GeneratePage and unknown styles throw, like
      // RegisterStreams.
      switch (ioStyle)
      {
      case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.GeneratePage:
        throw new InvalidOperationException();
      case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.ScrollPage:
        return 6;
      case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.AttachPage:
        return 5;
      default:
        throw new ArgumentOutOfRangeException();
      }
    }
  }
}
