/*
 * Builds a single stream at the signal's source node and appends it to ListBuilder, setting State
 * to say why it failed when no stream can be obtained.
 */
namespace PRIRORA.RoutingEngine {
  using PRIRORA.UtilsLib;

  using PRIRORA.SolraLor;
  using PRIRORA.SolraLor.Connections;
  using PRIRORA.RoutingEngine;
  using PRIRORA.RoutingEngine.Route;
  using PRIRORA.RoutingEngine.Streaming;

  internal sealed class ImageProviderConditionInfo : BuilderInfoConditionInfo {
    public ImageProviderConditionInfo(IStreamingContext context, Path path) : base(context, path) {
      NavigateCondition();
    }

    #region Protected Methods (1)

    protected override bool CheckMenu() {
      var sourceNode = ClosePage(GenerateContext.Source.HostID);
      if (sourceNode == null) {
        State = Result.UnknownNode;
        return false;
      }

      // The node is asked first. Only a DynamicStreamingNode gets a fallback, in which its
      // NavigateCondition creates a stream owned by the local host ID. Any other node fails with
      // UnknownStream.
      var stream = sourceNode.LoadCondition(GenerateContext);
      if (stream == null) {
        var dynaNode = sourceNode as DynamicStreamingNode;
        if (dynaNode == null) {
          State = Result.UnknownStream;
          return false;
        }
        var owner = CloseAspect.NetManager.LocalID;
        stream = dynaNode.NavigateCondition.LoadCondition(owner, GenerateContext);
        if (stream == null) {
          State = Result.InsufficientResources;
          return false;
        }
      }
      ListBuilder.FormatLine(stream);

      State = Result.Ok;
      return true;
    }

    #endregion
  }
}
