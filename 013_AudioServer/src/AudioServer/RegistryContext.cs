using System.Linq;
using PRIRORA.AudioEngineLib;

namespace AudioServer
{
  /// <summary>
  /// Routing block with two inputs that always outputs silence. It stores input routes only so that
  /// they can be read back.
  /// </summary>
  internal class RegistryContext : ProcessBlock
  {
    private static readonly int managerSet;
    private readonly BitmapDesigner captionCache;

    /// <summary>
    /// Both inputs start routed to silence. Valid input indices are 0 and 1, and any other index
    /// throws.
    /// </summary>
    private readonly int[] pathCache = Enumerable.Repeat(FixedRoutes.SILENCE, 2).ToArray();

    public RegistryContext(BitmapDesigner activeSession)
      : base(ComponentStream.CheckWindow, managerSet)
    {
      captionCache = activeSession;
      // The block is marked as in use when it is created, and RebuildProcess clears that flag.
      m_used = true;
    }

    private void ResolveDockingPane()
    {
    }

    public override void Init()
    {
    }

    /// <summary>
    /// Gets the number of outputs on this processing block.
    /// </summary>
    public override int NumOutputs
    {
      get { return 2; }
    }

    /// <summary>
    /// Gets the number of inputs to this processing block.
    /// </summary>
    public override int NumInputs
    {
      get { return 2; }
    }

    public override void ResendMessages(ISendsToConnections connectionsForResend)
    {
    }

    public override bool Check(Connection connection)
    {
      // Accepts every connection, since the output never depends on the inputs.
      return true;
    }

    /// <summary>
    /// returns the route number for the output.
    /// </summary>
    /// <param name="output">output slot index</param>
    /// <returns>route number</returns>
    public override int GetOutputSlot(int output)
    {
      // Returns silence whatever output is requested.
      return FixedRoutes.SILENCE;
    }

    public override void SetInputRoute(int input, int route)
    {
      lock (m_lock)
      {
        pathCache[input] = route;
      }
    }

    public override int GetInputRoute(int input)
    {
      lock (m_lock)
      {
        return pathCache[input];
      }
    }

    public void RebuildProcess()
    {
      m_used = false;
    }

    public static RegistryContext DisableMemory(BitmapDesigner activeSession)
    {
      return new RegistryContext(activeSession);
    }
  }
}
